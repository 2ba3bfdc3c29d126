// Replacement for DOTween's tweens: a Tweener moves one value of its target from where it stands when
// it starts to its end value under its Ease; a Sequence runs tweens and callbacks at their places on
// its own timeline. A finished tween is killed, so it is no longer active.
using System;
using System.Collections.Generic;

namespace DG.Tweening {

    public delegate void TweenCallback();

    public class Tween {

        internal object target;
        internal float duration;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true;
        internal bool complete;
        internal bool nested;
        internal float position;
        internal TweenCallback onComplete;
        private bool started;

        internal Tween() {
            DOTween.Add(this);
        }

        /// <summary>Moves to that point of its own timeline; at its end it completes, and a tween that
        /// is not part of a sequence is killed.</summary>
        internal void Goto(float to) {
            if (!active || complete) {
                return;
            }
            position = to;
            if (!started) {
                started = true;
                Begin();
            }
            Apply(Math.Min(to, duration));
            if (to >= duration) {
                complete = true;
                onComplete?.Invoke();
                if (!nested) {
                    End(false);
                }
            }
        }

        internal void End(bool completeFirst) {
            if (completeFirst && !complete) {
                Goto(duration);
            }
            active = false;
            KillParts();
        }

        /// <summary>Takes the start values, when the tween first runs.</summary>
        internal virtual void Begin() {
        }

        /// <summary>Sets the target as it stands at that time, from 0 to the duration.</summary>
        internal virtual void Apply(float time) {
        }

        internal virtual void KillParts() {
        }
    }

    public class Tweener : Tween {

        private readonly Func<Action<float>> begin;
        private Action<float> setter;

        /// <param name="begin">Reads the start value and returns the setter of an eased fraction from 0 to 1.</param>
        internal Tweener(object target, float duration, Func<Action<float>> begin) {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
        }

        internal override void Begin() {
            setter = begin();
        }

        internal override void Apply(float time) {
            setter(Easing.Evaluate(ease, duration > 0f ? time / duration : 1f));
        }
    }

    public sealed class Sequence : Tween {

        private readonly List<(float at, Tween tween)> parts = new List<(float at, Tween tween)>();
        internal float lastStart;

        internal Sequence() {
            ease = Ease.Linear;
        }

        internal Sequence Insert(float at, Tween tween) {
            tween.nested = true;
            DOTween.tweens.Remove(tween);
            parts.Add((at, tween));
            lastStart = at;
            duration = Math.Max(duration, at + tween.duration);
            return this;
        }

        internal override void Apply(float time) {
            float eased = duration > 0f ? Easing.Evaluate(ease, time / duration) * duration : time;
            foreach ((float at, Tween tween) in parts.ToArray()) {
                if (eased >= at) {
                    tween.Goto(eased - at);
                }
            }
        }

        internal override void KillParts() {
            foreach ((float at, Tween tween) in parts) {
                tween.End(false);
            }
        }
    }
}

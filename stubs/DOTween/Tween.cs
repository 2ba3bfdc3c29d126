// Replacement for DOTween's tweens: a Tweener moves one value of its target from where it stands when
// it starts to its end value under its Ease; a Sequence runs tweens and callbacks at their places on
// its own timeline. A finished tween is killed, so it is no longer active, unless SetAutoKill(false).
using System;
using System.Collections.Generic;

namespace DG.Tweening {

    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    public enum LoopType { Restart, Yoyo }

    public class Tween {

        public float timeScale = 1f;
        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true;
        internal bool complete;
        internal bool nested;
        internal bool paused;
        internal bool autoKill = true;
        internal bool speedBased;
        internal bool independentUpdate;
        internal float position;
        internal TweenCallback onComplete;
        internal TweenCallback onUpdate;
        internal bool started;
        private int loopsDone;

        internal Tween() {
            DOTween.Add(this);
        }

        /// <summary>The length of its timeline: the delay and every loop, endless for endless loops.</summary>
        internal float Span => delay + (loops < 0 ? float.PositiveInfinity : duration * Math.Max(1, loops));

        /// <summary>Goes to that point of its own timeline, forwards or back. At the end it completes,
        /// and a tween that is not part of a sequence is then killed unless it is kept.</summary>
        internal void Goto(float to) {
            if (!active) {
                return;
            }
            position = to;
            if (to < delay && !started) {
                return;
            }
            if (!started) {
                started = true;
                Begin();
            }
            float time = Math.Max(0f, to - delay);
            bool finished = time >= Span - delay;
            int loop = finished ? Math.Max(1, loops) - 1 : duration > 0f ? (int)(time / duration) : 0;
            float local = finished ? duration : time - loop * duration;
            if (loop != loopsDone) {
                loopsDone = loop;
                NewLoop();
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) {
                local = duration - local;
            }
            Apply(local);
            onUpdate?.Invoke();
            if (finished && !complete) {
                complete = true;
                onComplete?.Invoke();
                if (!nested && autoKill) {
                    End(false);
                }
            } else if (!finished) {
                complete = false;
            }
        }

        internal void End(bool completeFirst) {
            if (completeFirst && active && !complete && loops >= 0) {
                Goto(Span);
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

        internal virtual void NewLoop() {
        }

        internal virtual void KillParts() {
        }
    }

    public class Tweener : Tween {

        private readonly Func<Action<float>> begin;
        private Action<float> setter;
        internal Func<float> measure;

        /// <param name="begin">Reads the start value and returns the setter of an eased fraction from 0 to 1.</param>
        internal Tweener(object target, float duration, Func<Action<float>> begin) {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
        }

        /// <summary>A speed-based tween's duration is its speed: it takes the way it has to go over that.</summary>
        internal override void Begin() {
            setter = begin();
            if (speedBased && measure != null) {
                duration = duration > 0f ? measure() / duration : 0f;
            }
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
            duration = Math.Max(duration, at + (float.IsInfinity(tween.Span) ? tween.delay + tween.duration : tween.Span));
            return this;
        }

        internal Sequence Call(float at, TweenCallback callback) {
            parts.Add((at, new Tween { nested = true, onComplete = callback }));
            DOTween.tweens.Remove(parts[parts.Count - 1].tween);
            duration = Math.Max(duration, at);
            return this;
        }

        /// <summary>Each part at its own time; one the sequence has gone back before goes back to its start.
        /// At the sequence's end each finite part is at its own end, whatever the float rounding of at + span.</summary>
        internal override void Apply(float time) {
            float eased = duration > 0f ? Easing.Evaluate(ease, time / duration) * duration : time;
            foreach ((float at, Tween tween) in parts.ToArray()) {
                if (eased >= at) {
                    tween.Goto(time >= duration && !float.IsInfinity(tween.Span) ? Math.Max(eased - at, tween.Span) : eased - at);
                } else if (tween.started && tween.Span > 0f) {
                    tween.Goto(0f);
                }
            }
        }

        /// <summary>A new loop plays the parts and their callbacks again.</summary>
        internal override void NewLoop() {
            foreach ((float at, Tween tween) in parts) {
                tween.complete = false;
            }
        }

        internal override void KillParts() {
            foreach ((float at, Tween tween) in parts) {
                tween.End(false);
            }
        }
    }
}

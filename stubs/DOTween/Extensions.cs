// Replacement for DOTween's extension methods: the shortcuts that tween a Transform (the tween's target
// is the component), the settings, and the controls of a running tween.
using System;
using UnityEngine;

namespace DG.Tweening {

    public static class ShortcutExtensions {

        public static Tweener DOScale(this Transform target, float endValue, float duration) {
            return new Tweener(target, duration, () => {
                Vector3 from = target.localScale;
                Vector3 to = Vector3.one * endValue;
                return eased => target.localScale = from + (to - from) * eased;
            });
        }

        /// <summary>Swings the scale towards start + punch and back, vibrato times, dying out to the start.
        /// Elasticity is how far each swing goes past the start, from 0 to 1.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) {
            return new Tweener(target, duration, () => {
                Vector3 from = target.localScale;
                return eased => target.localScale = from + punch * Punch(eased, vibrato, elasticity);
            });
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        private static float Punch(float t, int vibrato, float elasticity) {
            float swing = (float)Math.Sin(t * Math.PI * Math.Max(1, vibrato)) * (1f - t);
            return swing < 0f ? swing * elasticity : swing;
        }
    }

    public static class TweenSettingsExtensions {

        /// <summary>Runs the tween together with the one added before it.</summary>
        public static Sequence Join(this Sequence sequence, Tween tween) => sequence.Insert(sequence.lastStart, tween);

        public static T SetEase<T>(this T tween, Ease ease) where T : Tween {
            tween.ease = ease;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween {
            tween.onComplete = action;
            return tween;
        }
    }

    public static class TweenExtensions {

        public static void Kill(this Tween tween, bool complete = false) => tween.End(complete);

        /// <summary>Waits in a coroutine until the tween is complete or killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween tween) => new Completion(tween);

        private sealed class Completion : CustomYieldInstruction {

            private readonly Tween tween;

            internal Completion(Tween tween) {
                this.tween = tween;
            }

            public override bool keepWaiting => tween.active && !tween.complete;
        }
    }
}

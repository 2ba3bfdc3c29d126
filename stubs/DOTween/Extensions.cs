// Replacement for DOTween's extension methods: the shortcuts that tween a component (the tween's target
// is that component), the settings, and the controls of a running tween.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {

    public enum PathType { Linear, CatmullRom }

    /// <summary>
    /// Only TopDown2D is defined here. DOTween's PathMode also has Ignore, Full3D and
    /// Sidescroller2D.
    /// </summary>
    public enum PathMode { TopDown2D }

    /// <summary>
    /// DOTween's RotateMode also has WorldAxisAdd, which this stub lacks.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }

    public static class ShortcutExtensions {

        private static readonly System.Random shakes = new System.Random();

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
            return Move(target, duration, snapping, from => endValue);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) {
            return Move(target, duration, snapping, from => new Vector3(endValue, from.y, from.z));
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) {
            return Move(target, duration, snapping, from => new Vector3(from.x, endValue, from.z));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
            return new Tweener(target, duration, () => {
                Vector3 from = target.localPosition;
                return eased => target.localPosition = Snap(from + (endValue - from) * eased, snapping);
            });
        }

        /// <summary>Jumps numJumps times to the end position, each arc jumpPower high; the sequence's
        /// ease runs the whole jump.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false) {
            Sequence jump = DOTween.Sequence();
            jump.target = target;
            jump.Insert(0f, new Tweener(target, duration, () => {
                Vector3 from = target.position;
                return eased => {
                    float arc = eased * Math.Max(1, numJumps) % 1f;
                    float height = eased >= 1f ? 0f : jumpPower * 4f * arc * (1f - arc);
                    target.position = Snap(from + (endValue - from) * eased + Vector3.up * height, snapping);
                };
            }).SetEase(Ease.Linear));
            return jump;
        }

        /// <summary>Goes through the points from where the transform stands, at an even speed along the
        /// way: straight lines, or a Catmull-Rom curve through the points.</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution) {
            // pathMode is never read here. In DOTween it sets how the target is oriented along the
            // path when it looks ahead.
            List<Vector3> samples = new List<Vector3>();
            List<float> lengths = new List<float>();
            Tweener tween = new Tweener(target, duration, () => {
                List<Vector3> points = new List<Vector3> { target.position };
                points.AddRange(path);
                samples.Add(points[0]);
                lengths.Add(0f);
                int steps = pathType == PathType.Linear ? 1 : Math.Max(1, resolution);
                for (int segment = 0; segment + 1 < points.Count; segment++) {
                    for (int step = 1; step <= steps; step++) {
                        Vector3 point = pathType == PathType.Linear ? points[segment + 1] : CatmullRom(points, segment, (float)step / steps);
                        lengths.Add(lengths[lengths.Count - 1] + Vector3.Distance(samples[samples.Count - 1], point));
                        samples.Add(point);
                    }
                }
                return eased => target.position = AlongPath(samples, lengths, eased);
            });
            tween.measure = () => lengths[lengths.Count - 1];
            return tween;
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            return new Tweener(target, duration, () => {
                Quaternion from = target.rotation;
                return eased => target.rotation = Rotated(from, endValue, mode, eased);
            });
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            return new Tweener(target, duration, () => {
                Quaternion from = target.localRotation;
                return eased => target.localRotation = Rotated(from, endValue, mode, eased);
            });
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration) {
            return new Tweener(target, duration, () => {
                Quaternion from = target.rotation;
                return eased => target.rotation = Quaternion.Slerp(from, endValue, eased);
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(Vector3.one * endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) {
            return new Tweener(target, duration, () => {
                Vector3 from = target.localScale;
                return eased => target.localScale = from + (endValue - from) * eased;
            });
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) {
            return new Tweener(target, duration, () => {
                Vector3 from = target.localScale;
                return eased => target.localScale = new Vector3(from.x + (endValue - from.x) * eased, from.y, from.z);
            });
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) {
            return new Tweener(target, duration, () => {
                float from = target.color.a;
                return eased => {
                    Color color = target.color;
                    color.a = from + (endValue - from) * eased;
                    target.color = color;
                };
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) {
            return new Tweener(target, duration, () => {
                float from = target.alpha;
                return eased => target.alpha = from + (endValue - from) * eased;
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

        /// <summary>Swings the local rotation by the punch angles, as DOPunchScale swings the scale.</summary>
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) {
            return new Tweener(target, duration, () => {
                Quaternion from = target.localRotation;
                return eased => target.localRotation = from * Quaternion.Euler(punch * Punch(eased, vibrato, elasticity));
            });
        }

        /// <summary>Moves the position about the start by up to strength on each axis, to a new random
        /// place vibrato times a second, dying out when fadeOut, and back to the start at the end.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) {
            // randomness is never read here. In DOTween it turns each shake's direction by up to
            // that many degrees.
            return new Tweener(target, duration, () => {
                Vector3 from = target.localPosition;
                int steps = Math.Max(1, (int)Math.Round(vibrato * duration));
                Vector3[] offsets = new Vector3[steps + 1];
                for (int i = 1; i < steps; i++) {
                    offsets[i] = Vector3.Scale(strength, new Vector3(Unit(), Unit(), Unit()));
                }
                return eased => {
                    float at = Mathf.Clamp01(eased) * steps;
                    int step = Math.Min(steps - 1, (int)at);
                    Vector3 offset = offsets[step] + (offsets[step + 1] - offsets[step]) * (at - step);
                    target.localPosition = Snap(from + offset * (fadeOut ? 1f - eased : 1f), snapping);
                };
            });
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        private static Tweener Move(Transform target, float duration, bool snapping, Func<Vector3, Vector3> end) {
            return new Tweener(target, duration, () => {
                Vector3 from = target.position;
                Vector3 to = end(from);
                return eased => target.position = Snap(from + (to - from) * eased, snapping);
            });
        }

        /// <summary>Fast: the shortest way to the angles. FastBeyond360: each angle from where it stands to
        /// the end value, full turns included. LocalAxisAdd: the angles added around the local axes.</summary>
        private static Quaternion Rotated(Quaternion from, Vector3 endValue, RotateMode mode, float eased) {
            switch (mode) {
                case RotateMode.FastBeyond360:
                    Vector3 start = from.eulerAngles;
                    return Quaternion.Euler(start + (endValue - start) * eased);
                case RotateMode.LocalAxisAdd:
                    return from * Quaternion.Euler(endValue * eased);
                default:
                    return Quaternion.Slerp(from, Quaternion.Euler(endValue), eased);
            }
        }

        private static float Punch(float t, int vibrato, float elasticity) {
            float swing = (float)Math.Sin(t * Math.PI * Math.Max(1, vibrato)) * (1f - t);
            return swing < 0f ? swing * elasticity : swing;
        }

        private static float Unit() => (float)(shakes.NextDouble() * 2.0 - 1.0);

        private static Vector3 Snap(Vector3 v, bool snapping) {
            return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
        }

        private static Vector3 CatmullRom(List<Vector3> points, int segment, float t) {
            Vector3 p0 = points[Math.Max(0, segment - 1)], p1 = points[segment];
            Vector3 p2 = points[segment + 1], p3 = points[Math.Min(points.Count - 1, segment + 2)];
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (t * t) + (3f * p1 - p0 - 3f * p2 + p3) * (t * t * t));
        }

        private static Vector3 AlongPath(List<Vector3> samples, List<float> lengths, float eased) {
            float distance = lengths[lengths.Count - 1] * Mathf.Clamp01(eased);
            for (int i = 1; i < samples.Count; i++) {
                if (lengths[i] >= distance) {
                    float part = lengths[i] - lengths[i - 1];
                    return Vector3.Lerp(samples[i - 1], samples[i], part > 0f ? (distance - lengths[i - 1]) / part : 1f);
                }
            }
            return samples[samples.Count - 1];
        }
    }

    public static class TweenSettingsExtensions {

        public static Sequence Append(this Sequence sequence, Tween tween) => sequence.Insert(sequence.duration, tween);

        /// <summary>Runs the tween together with the one added before it.</summary>
        public static Sequence Join(this Sequence sequence, Tween tween) => sequence.Insert(sequence.lastStart, tween);

        public static Sequence Insert(this Sequence sequence, float atPosition, Tween tween) => sequence.Insert(atPosition, tween);

        public static Sequence AppendInterval(this Sequence sequence, float interval) {
            sequence.duration += interval;
            return sequence;
        }

        public static Sequence AppendCallback(this Sequence sequence, TweenCallback callback) => sequence.Call(sequence.duration, callback);

        public static Sequence InsertCallback(this Sequence sequence, float atPosition, TweenCallback callback) => sequence.Call(atPosition, callback);

        public static T SetEase<T>(this T tween, Ease ease) where T : Tween {
            tween.ease = ease;
            return tween;
        }

        public static T SetDelay<T>(this T tween, float delay) where T : Tween {
            tween.delay = delay;
            return tween;
        }

        /// <summary>-1 loops for ever.</summary>
        public static T SetLoops<T>(this T tween, int loops) where T : Tween => tween.SetLoops(loops, LoopType.Restart);

        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween {
            tween.loops = loops;
            tween.loopType = loopType;
            return tween;
        }

        public static T SetTarget<T>(this T tween, object target) where T : Tween {
            tween.target = target;
            return tween;
        }

        public static T SetAutoKill<T>(this T tween, bool autoKillOnCompletion) where T : Tween {
            tween.autoKill = autoKillOnCompletion;
            return tween;
        }

        /// <summary>The duration becomes a speed in units a second.</summary>
        public static T SetSpeedBased<T>(this T tween) where T : Tween {
            tween.speedBased = true;
            return tween;
        }

        /// <summary>An independent update ignores the engine's time scale, which is always 1 here.</summary>
        public static T SetUpdate<T>(this T tween, bool isIndependentUpdate) where T : Tween {
            tween.independentUpdate = isIndependentUpdate;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween {
            tween.onComplete = action;
            return tween;
        }

        public static T OnUpdate<T>(this T tween, TweenCallback action) where T : Tween {
            tween.onUpdate = action;
            return tween;
        }
    }

    public static class TweenExtensions {

        public static void Kill(this Tween tween, bool complete = false) => tween.End(complete);

        public static bool IsActive(this Tween tween) => tween.active;

        public static bool IsComplete(this Tween tween) => tween.complete;

        public static T Pause<T>(this T tween) where T : Tween {
            tween.paused = true;
            return tween;
        }

        /// <summary>Seconds, without the delay; endless loops last for ever.</summary>
        public static float Duration(this Tween tween, bool includeLoops = true) {
            return includeLoops ? tween.Span - tween.delay : tween.duration;
        }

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

// Replacement for DOTween's static class: it keeps the running tweens, and a hidden GameObject with one
// behaviour advances them each frame, so the engine needs no hook for it.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {

    public static class DOTween {

        internal static readonly List<Tween> tweens = new List<Tween>();
        private static TweenUpdater updater;

        public static Sequence Sequence() => new Sequence();

        /// <summary>Kills the running tweens of that target, not those inside a sequence; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false) {
            int killed = 0;
            foreach (Tween tween in tweens.ToArray()) {
                if (tween.active && Equals(tween.target, targetOrId)) {
                    tween.End(complete);
                    killed++;
                }
            }
            return killed;
        }

        internal static void Add(Tween tween) {
            if (updater == null) {
                GameObject host = new GameObject("[DOTween]");
                host.hideFlags = HideFlags.HideInHierarchy;
                updater = host.AddComponent<TweenUpdater>();
            }
            tweens.Add(tween);
        }

        /// <summary>Moves each running tween on; one whose target was destroyed is killed.</summary>
        internal static void Advance(float deltaTime) {
            foreach (Tween tween in tweens.ToArray()) {
                if (tween.target is Object target && target == null) {
                    tween.End(false);
                }
                if (tween.active && !tween.complete && !tween.paused) {
                    tween.Goto(tween.position + deltaTime * tween.timeScale);
                }
            }
            tweens.RemoveAll(tween => !tween.active);
        }

        private sealed class TweenUpdater : MonoBehaviour {

            private void Update() {
                Advance(Time.deltaTime);
            }

            private void OnDestroy() {
                tweens.Clear();
            }
        }
    }

    public static class DOVirtual {

        /// <summary>Calls back with the eased value from one to the other, each update.</summary>
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) {
            return new Tweener(null, duration, () => eased => onVirtualUpdate(from + (to - from) * eased));
        }

        public static Tweener Vector3(UnityEngine.Vector3 from, UnityEngine.Vector3 to, float duration, TweenCallback<UnityEngine.Vector3> onVirtualUpdate) {
            return new Tweener(null, duration, () => eased => onVirtualUpdate(from + (to - from) * eased));
        }
    }
}

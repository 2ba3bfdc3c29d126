// Stand-in for the Unity engine's Animator: a controller's clips are its states, found by short name or
// "Base Layer." path or either hash; normalizedTime advances by deltaTime * speed / length each frame
// while the animator is enabled, and on Update(deltaTime). Nothing is posed.
using System;

namespace UnityEngine {

    public class AnimationClip : Object {

        /// <summary>Seconds; set by the scene in place of keyframes.</summary>
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object {

        public RuntimeAnimatorController(params AnimationClip[] animationClips) {
            this.animationClips = animationClips;
        }

        public AnimationClip[] animationClips { get; }
    }

    public struct AnimatorStateInfo {

        private readonly AnimationClip clip;

        internal AnimatorStateInfo(AnimationClip clip, float normalizedTime) {
            this.clip = clip;
            this.normalizedTime = normalizedTime;
        }

        public float normalizedTime { get; }

        public bool IsName(string name) => clip != null && Animator.Names(clip, Animator.StringToHash(name));
    }

    public class Animator : Behaviour {

        private AnimationClip state;
        private float normalizedTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed { get; set; } = 1f;

        /// <summary>The 32-bit FNV-1a hash of the name.</summary>
        public static int StringToHash(string name) {
            uint hash = 2166136261;
            foreach (char c in name) {
                hash = (hash ^ c) * 16777619;
            }
            return unchecked((int)hash);
        }

        public void Play(int stateNameHash, int layer, float normalizedTime) {
            foreach (AnimationClip clip in runtimeAnimatorController?.animationClips ?? Array.Empty<AnimationClip>()) {
                if (Names(clip, stateNameHash)) {
                    state = clip;
                    this.normalizedTime = normalizedTime;
                }
            }
        }

        public void Update(float deltaTime) {
            if (state != null && state.length > 0f) {
                normalizedTime += deltaTime * speed / state.length;
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state, normalizedTime);

        internal override void Tick(float deltaTime) => Update(deltaTime);

        internal static bool Names(AnimationClip clip, int hash) => hash == StringToHash(clip.name) || hash == StringToHash("Base Layer." + clip.name);
    }
}

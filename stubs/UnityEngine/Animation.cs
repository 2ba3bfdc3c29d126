// Stand-in for the Unity engine's Animator: a controller's clips are its states, found by short name or
// "Base Layer." path or either hash; the first clip is the default state. normalizedTime advances by
// deltaTime * speed / length each frame while the animator is enabled, and on Update(deltaTime), past 1
// for looping use. Nothing is posed.
using System;

namespace UnityEngine {

    public enum AnimatorCullingMode { AlwaysAnimate }

    public class AnimationClip : Object {

        /// <summary>Seconds; set by the scene in place of keyframes.</summary>
        public float length { get; set; }

        public float frameRate { get; set; } = 60f;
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

        public float length => clip == null ? 0f : clip.length;

        public bool IsName(string name) => clip != null && Animator.Names(clip, Animator.StringToHash(name));
    }

    public class Animator : Behaviour {

        private AnimationClip state;
        private float normalizedTime;
        private float transitionLeft;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed { get; set; } = 1f;

        public AnimatorCullingMode cullingMode { get; set; }

        /// <summary>The 32-bit FNV-1a hash of the name.</summary>
        public static int StringToHash(string name) {
            uint hash = 2166136261;
            foreach (char c in name) {
                hash = (hash ^ c) * 16777619;
            }
            return unchecked((int)hash);
        }

        public bool HasState(int layerIndex, int stateID) => Find(stateID) != null;

        public void Play(int stateNameHash, int layer, float normalizedTime) {
            AnimationClip clip = Find(stateNameHash);
            if (clip != null) {
                state = clip;
                this.normalizedTime = normalizedTime;
                transitionLeft = 0f;
            }
        }

        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);

        /// <summary>Moves to the state, starting fixedTimeOffset seconds into it, and is in transition
        /// for fixedTransitionDuration seconds.</summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer, float fixedTimeOffset) {
            AnimationClip clip = Find(StringToHash(stateName));
            if (clip != null) {
                state = clip;
                normalizedTime = clip.length > 0f ? fixedTimeOffset / clip.length : 0f;
                transitionLeft = fixedTransitionDuration;
            }
        }

        public bool IsInTransition(int layerIndex) => transitionLeft > 0f;

        /// <summary>Back to the default state, at its start.</summary>
        public void Rebind() {
            state = null;
            normalizedTime = 0f;
            transitionLeft = 0f;
        }

        /// <summary>Puts the animated properties back to their defaults; nothing is posed here.</summary>
        public void WriteDefaultValues() {
        }

        public void Update(float deltaTime) {
            AnimationClip current = Current;
            if (current != null && current.length > 0f) {
                normalizedTime += deltaTime * speed / current.length;
            }
            transitionLeft = Math.Max(0f, transitionLeft - deltaTime * speed);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(Current, normalizedTime);

        internal override void Tick(float deltaTime) => Update(deltaTime);

        private AnimationClip Current {
            get {
                AnimationClip[] clips = runtimeAnimatorController?.animationClips;
                if (state == null && clips != null && clips.Length > 0) {
                    state = clips[0];
                }
                return state;
            }
        }

        private AnimationClip Find(int hash) {
            foreach (AnimationClip clip in runtimeAnimatorController?.animationClips ?? Array.Empty<AnimationClip>()) {
                if (Names(clip, hash)) {
                    return clip;
                }
            }
            return null;
        }

        internal static bool Names(AnimationClip clip, int hash) => hash == StringToHash(clip.name) || hash == StringToHash("Base Layer." + clip.name);
    }
}

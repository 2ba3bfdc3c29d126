// Replacement for EduUtils.Sound, written from its callers: nothing is heard; playing a clip writes
// "sound NAME" to standard output.
using UnityEngine;

namespace EduUtils.Sound {

    public class SoundManager {

        private static SoundManager instance;

        /// <summary>Forgets the clips of the game before.</summary>
        public static void reset() {
            instance = null;
        }

        public static SoundManager getInstance() {
            if (instance == null) {
                instance = new SoundManager();
            }
            return instance;
        }

        /// <summary>Registers a clip on a volume layer, "SFX" or "VOICE".</summary>
        public SoundClip addSound(AudioClip clip, string layer) => new SoundClip(clip, layer);

        public void Play(SoundClip clip) {
            Debug.Log("sound " + clip.clip.name);
        }
    }

    public class SoundClip {

        internal readonly AudioClip clip;
        internal readonly string layer;

        internal SoundClip(AudioClip clip, string layer) {
            this.clip = clip;
            this.layer = layer;
        }
    }
}

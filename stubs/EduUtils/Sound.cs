// Replacement for EduUtils.Sound, written from its callers: nothing is heard; playing a clip writes
// "sound NAME" to standard output.
using System.Collections.Generic;
using EduUtils.Interface;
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

        public List<SoundClip> addSounds(AudioClip[] clips, string layer) {
            List<SoundClip> added = new List<SoundClip>();
            foreach (AudioClip clip in clips) {
                added.Add(addSound(clip, layer));
            }
            return added;
        }

        public AudibleSound Play(SoundClip clip) => clip.Play();

        /// <summary>Plays a clip that belongs to that object, such as a spoken request.</summary>
        public AudibleSound Play(SoundClip clip, GameObject owner, bool flag) => clip.Play();
    }

    public class SoundClip {

        internal readonly AudioClip clip;
        internal readonly string layer;

        internal SoundClip(AudioClip clip, string layer) {
            this.clip = clip;
            this.layer = layer;
        }

        public float Length => clip.length;

        /// <summary>The clip's volume against its layer's, from 0 to 1.</summary>
        public float RelativeVolume { get; set; } = 1f;

        public AudibleSound Play() => new AudibleSound(clip);
    }
}

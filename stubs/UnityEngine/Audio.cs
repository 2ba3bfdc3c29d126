// Stand-in for the Unity engine's audio clips: nothing is heard; a clip has a name and a length.
namespace UnityEngine {

    public class AudioClip : Object {

        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }
}

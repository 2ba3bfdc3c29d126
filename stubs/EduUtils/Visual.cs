// Replacement for EduUtils.Visual, written from its callers: a sequence that shows one of its children,
// and the cleaner that plays an effect's particles and then destroys the effect.
using UnityEngine;

namespace EduUtils.Visual {

    public class ObjectSequence : MonoBehaviour {

        public GameObject[] children;
        public bool startRandom;
        private int currentIndex;

        public GameObject CurrentChild => children[currentIndex];

        public int CurrentChildIndex => currentIndex;

        private void Awake() {
            setCurrentChildIndex(currentIndex);
        }

        private void Start() {
            if (startRandom) {
                setCurrentChildIndex(Random.Range(0, children.Length));
            }
        }

        /// <summary>Shows that child and hides the others.</summary>
        public void setCurrentChildIndex(int index) {
            currentIndex = index;
            for (int i = 0; i < children.Length; i++) {
                children[i].SetActive(i == index);
            }
        }
    }

    public class ParticleSystemCleaner : MonoBehaviour {

        public ParticleSystem attachedParticleSystem => GetComponent<ParticleSystem>();

        private void Start() {
            attachedParticleSystem.Play(true);
        }

        private void Update() {
            if (!attachedParticleSystem.IsAlive(true)) {
                Destroy(gameObject);
            }
        }
    }
}

// Replacement for EduUtils.Interface, written from its callers: the base of every game script, a
// playing sound, and the grid of cells a board is laid on.
using EduUtils.GameUtil;
using UnityEngine;

namespace EduUtils.Interface {

    public class MainGameScript : MonoBehaviour {

        public bool gameIsDead { get; private set; }

        /// <summary>Ends the game once: 1 is won, 0 is lost.</summary>
        public void die(int result) {
            if (gameIsDead) {
                return;
            }
            gameIsDead = true;
            Debug.Log("game over: " + result);
        }
    }

    /// <summary>One playing sound; playing it writes "sound NAME".</summary>
    public class AudibleSound {

        private readonly AudioClip clip;

        internal AudibleSound(AudioClip clip) {
            this.clip = clip;
            Play();
        }

        public bool playing { get; private set; }

        public bool loop { get; set; }

        /// <summary>Plays the sound again from its start.</summary>
        public void Play() {
            playing = true;
            Debug.Log("sound " + clip.name);
        }

        public void Stop() {
            playing = false;
        }
    }

    /// <summary>A grid of cell objects, row by row; row 0 is the top.</summary>
    public class GridRep : MonoBehaviour {

        public int rows;
        public int cols;
        public MultiDimensionalGameObjectArray[] grid;

        public MultiDimensionalGameObjectArray this[int row] => grid[row];
    }
}

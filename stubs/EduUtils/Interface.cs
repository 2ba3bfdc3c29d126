// Replacement for EduUtils.Interface, written from its callers: the base of every game script.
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
}

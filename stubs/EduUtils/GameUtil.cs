// Replacement for EduUtils.GameUtil, written from its callers: the heart display, one heart a life.
using UnityEngine;

namespace EduUtils.GameUtil {

    public class LifeHUD : MonoBehaviour {

        public SpriteRenderer[] hearts;
        private int _currentLifes;

        private void Awake() {
            _currentLifes = hearts.Length;
        }

        /// <summary>Hides one heart and returns the lives left.</summary>
        public int decreaseLifes() {
            if (_currentLifes > 0) {
                _currentLifes--;
                hearts[_currentLifes].gameObject.SetActive(false);
            }
            Debug.Log("lives " + _currentLifes);
            return _currentLifes;
        }
    }
}

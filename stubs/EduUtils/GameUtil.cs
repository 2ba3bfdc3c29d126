// Replacement for EduUtils.GameUtil, written from its callers: the heart display, one heart a life, and
// the rows that the inspector shows of 2-D tables of sequences and objects.
using System;
using EduUtils.Visual;
using UnityEngine;

namespace EduUtils.GameUtil {

    public class LifeHUD : MonoBehaviour {

        public SpriteRenderer[] hearts;

        public int _currentLifes { get; private set; }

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

    /// <summary>A row of ObjectSequences.</summary>
    [Serializable]
    public class MultiDimensionalSpriteArray {

        public ObjectSequence[] elements;

        public int Length => elements.Length;

        public ObjectSequence this[int index] => elements[index];
    }

    /// <summary>A row of GameObjects.</summary>
    [Serializable]
    public class MultiDimensionalGameObjectArray {

        public GameObject[] elements;

        public int Length => elements.Length;

        public GameObject this[int index] => elements[index];
    }
}

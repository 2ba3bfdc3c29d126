// Replacement for EduUtils.Events, written from its callers: the engine's mouse messages on an object
// with a Collider2D become MouseEvent calls with one MouseEventType a meaning.
using EduUtils.Visual;
using UnityEngine;

namespace EduUtils.Events {

    public enum MouseEventType { DOWN, PRESSED, UP, CLICK, ENTER, OVER, EXIT }

    public abstract class GenericMouseEvent<T> : MonoBehaviour {

        public delegate void MouseDelegate(T target, MouseEventType type);

        public event MouseDelegate MouseEvent;

        /// <summary>False: no event is raised.</summary>
        public bool canProces = true;

        /// <summary>Double clicks are not told apart: each click is raised at once.</summary>
        public bool hasDoubleClick;

        protected abstract T Target { get; }

        private void OnMouseDown() => Raise(MouseEventType.DOWN);

        private void OnMouseUp() => Raise(MouseEventType.UP);

        private void OnMouseUpAsButton() => Raise(MouseEventType.CLICK);

        private void OnMouseDrag() => RaiseMove(MouseEventType.PRESSED);

        private void OnMouseEnter() => Raise(MouseEventType.ENTER);

        private void OnMouseOver() => RaiseMove(MouseEventType.OVER);

        private void OnMouseExit() => Raise(MouseEventType.EXIT);

        /// <summary>The events of a moving or held pointer come only while they are captured.</summary>
        private void RaiseMove(MouseEventType type) {
            if (MouseEventProccessor.Instance.captureMouseMouveEvents) {
                Raise(type);
            }
        }

        private void Raise(MouseEventType type) {
            if (canProces) {
                MouseEvent?.Invoke(Target, type);
            }
        }
    }

    /// <summary>Mouse events of its own GameObject.</summary>
    public class MouseEventSystem : GenericMouseEvent<GameObject> {

        protected override GameObject Target => gameObject;
    }

    /// <summary>Mouse events of the ObjectSequence on its GameObject.</summary>
    public class SequenceMouseEvent : GenericMouseEvent<ObjectSequence> {

        protected override ObjectSequence Target => GetComponent<ObjectSequence>();
    }

    public class MouseEventProccessor : MonoBehaviour {

        private static MouseEventProccessor instance;

        public static MouseEventProccessor Instance {
            get {
                if (instance == null) {
                    GameObject host = new GameObject("MouseEventProccessor");
                    host.hideFlags = HideFlags.HideInHierarchy;
                    instance = host.AddComponent<MouseEventProccessor>();
                }
                return instance;
            }
        }

        /// <summary>True: the moving (OVER) and held (PRESSED) pointer raise events; ENTER and EXIT always do.</summary>
        public bool captureMouseMouveEvents;
    }

    public static class GameObjectExtensions {

        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component {
            T found = gameObject.GetComponent<T>();
            return found != null ? found : gameObject.AddComponent<T>();
        }
    }
}

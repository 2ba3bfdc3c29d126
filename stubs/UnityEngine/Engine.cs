// Stand-in for the Unity engine's player loop, with Time, Input, Debug and Random. The host calls
// Engine.Step once a frame; the engine's messages are called by name through reflection, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

    public static class Engine {

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object target, double time)> destroyQueue = new List<(Object, double)>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static bool pointerDown;
        internal static int frame;
        internal static double time;
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static Vector3 pointer;
        private static bool wasDown;
        private static GameObject hovered;
        private static GameObject pressed;

        /// <summary>Every live object of the scene, in the order of creation.</summary>
        public static IReadOnlyList<GameObject> Objects => objects;

        /// <summary>Runs one frame: Start for new behaviours, the mouse messages, Update, coroutines, the
        /// built-in components, LateUpdate, then the destruction of what was destroyed.</summary>
        public static void Step(float deltaTime) {
            frame++;
            time += deltaTime;
            Time.deltaTime = deltaTime;
            Time.time = (float)time;
            foreach (Behaviour behaviour in Behaviours()) {
                if (!behaviour.started && behaviour.isActiveAndEnabled) {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            SendMouseEvents();
            SendToStarted("Update");
            foreach (Behaviour behaviour in Behaviours()) {
                if (behaviour is MonoBehaviour script && !script.IsDestroyed) {
                    script.ResumeCoroutines();
                }
            }
            foreach (Behaviour behaviour in Behaviours()) {
                if (behaviour.isActiveAndEnabled) {
                    behaviour.Tick(deltaTime);
                }
            }
            SendToStarted("LateUpdate");
            keysDown.Clear();
            DestroyQueued();
        }

        /// <summary>Destroys the whole scene and sets the clock, the pointer and the keys back.</summary>
        public static void Reset() {
            foreach (GameObject gameObject in objects.ToArray()) {
                DestroyNow(gameObject);
            }
            destroyQueue.Clear();
            frame = 0;
            time = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            keys.Clear();
            keysDown.Clear();
            pointerDown = wasDown = false;
            hovered = pressed = null;
        }

        /// <summary>Puts the pointer over a world position; the next frame sends the mouse messages.</summary>
        public static void MovePointer(Vector3 worldPosition) {
            pointer = worldPosition;
        }

        public static void SetPointerDown(bool down) {
            pointerDown = down;
        }

        public static void SetKey(KeyCode key, bool down) {
            if (down) {
                if (keys.Add(key)) {
                    keysDown.Add(key);
                }
            } else {
                keys.Remove(key);
            }
        }

        /// <summary>The engine's messages for an object whose active or enabled state may have changed:
        /// Awake once it is first active, then OnEnable and OnDisable as it turns on and off.</summary>
        internal static void Refresh(GameObject root) {
            foreach (Component component in Tree(root)) {
                if (component is Behaviour behaviour) {
                    Refresh(behaviour);
                }
            }
        }

        internal static void Refresh(Behaviour behaviour) {
            if (behaviour.IsDestroyed) {
                return;
            }
            if (!behaviour.awoken && behaviour.gameObject.activeInHierarchy) {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            bool on = behaviour.isActiveAndEnabled;
            if (on != behaviour.wasOn) {
                behaviour.wasOn = on;
                Send(behaviour, on ? "OnEnable" : "OnDisable");
            }
            if (!behaviour.gameObject.activeInHierarchy && behaviour is MonoBehaviour script) {
                script.StopAllCoroutines();
            }
        }

        internal static void LogException(Exception exception) {
            Console.WriteLine("exception: " + exception);
        }

        private static void SendToStarted(string message) {
            foreach (Behaviour behaviour in Behaviours()) {
                if (behaviour.started && behaviour.isActiveAndEnabled) {
                    Send(behaviour, message);
                }
            }
        }

        private static List<Behaviour> Behaviours() {
            List<Behaviour> behaviours = new List<Behaviour>();
            foreach (GameObject gameObject in objects) {
                foreach (Component component in gameObject.components) {
                    if (component is Behaviour behaviour) {
                        behaviours.Add(behaviour);
                    }
                }
            }
            return behaviours;
        }

        private static List<Component> Tree(GameObject root) {
            List<Component> found = new List<Component>(root.components);
            foreach (Transform child in root.transform.children.ToArray()) {
                found.AddRange(Tree(child.gameObject));
            }
            return found;
        }

        /// <summary>Calls a message method of that name, of any visibility and without parameters, as the
        /// engine does; an IEnumerator it returns runs as a coroutine.</summary>
        private static void Send(Component component, string message) {
            Type type = component.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method)) {
                for (Type declaring = type; method == null && declaring != null; declaring = declaring.BaseType) {
                    method = declaring.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method == null || component.IsDestroyed) {
                return;
            }
            try {
                if (method.Invoke(component, null) is IEnumerator routine && component is MonoBehaviour script) {
                    script.StartCoroutine(routine);
                }
            } catch (TargetInvocationException exception) {
                LogException(exception.InnerException);
            }
        }

        private static void SendToObject(GameObject target, string message) {
            if (target == null) {
                return;
            }
            foreach (Component component in target.components.ToArray()) {
                if (component is MonoBehaviour script && script.isActiveAndEnabled) {
                    Send(script, message);
                }
            }
        }

        /// <summary>The mouse messages of the front-most active, enabled Collider2D under the pointer.</summary>
        private static void SendMouseEvents() {
            GameObject hit = HitTest();
            if (hit != hovered) {
                SendToObject(hovered, "OnMouseExit");
                hovered = hit;
                SendToObject(hit, "OnMouseEnter");
            }
            SendToObject(hit, "OnMouseOver");
            if (pointerDown && !wasDown) {
                pressed = hit;
                SendToObject(hit, "OnMouseDown");
            } else if (pointerDown) {
                SendToObject(pressed, "OnMouseDrag");
            } else if (wasDown) {
                SendToObject(pressed, "OnMouseUp");
                if (pressed != null && pressed == hit) {
                    SendToObject(pressed, "OnMouseUpAsButton");
                }
                pressed = null;
            }
            wasDown = pointerDown;
        }

        private static GameObject HitTest() {
            GameObject front = null;
            float frontZ = float.MaxValue;
            foreach (GameObject gameObject in objects) {
                Collider2D collider = gameObject.GetComponent<Collider2D>();
                if (collider == null || !collider.isActiveAndEnabled) {
                    continue;
                }
                Bounds bounds = collider.bounds;
                float z = gameObject.transform.position.z;
                if (pointer.x >= bounds.min.x && pointer.x <= bounds.max.x && pointer.y >= bounds.min.y && pointer.y <= bounds.max.y && z <= frontZ) {
                    front = gameObject;
                    frontZ = z;
                }
            }
            return front;
        }

        private static void DestroyQueued() {
            List<(Object target, double time)> due;
            while ((due = destroyQueue.FindAll(entry => entry.time <= time)).Count > 0) {
                destroyQueue.RemoveAll(entry => entry.time <= time);
                foreach ((Object target, double time) entry in due) {
                    DestroyNow(entry.target);
                }
            }
        }

        /// <summary>OnDisable and OnDestroy for the behaviours of the object and its children, then the
        /// objects leave the scene and compare equal to null.</summary>
        private static void DestroyNow(Object target) {
            if (target.IsDestroyed || target is Transform) {
                return;
            }
            if (!(target is GameObject) && !(target is Component)) {
                target.destroyed = true;
                return;
            }
            GameObject gameObject = target as GameObject;
            List<Component> doomed = gameObject != null ? Tree(gameObject) : new List<Component> { target as Component };
            foreach (Component component in doomed) {
                if (component is Behaviour behaviour) {
                    if (behaviour.wasOn) {
                        behaviour.wasOn = false;
                        Send(behaviour, "OnDisable");
                    }
                    if (behaviour.awoken) {
                        Send(behaviour, "OnDestroy");
                    }
                    (behaviour as MonoBehaviour)?.StopAllCoroutines();
                }
            }
            foreach (Component component in doomed) {
                component.destroyed = true;
                if (gameObject is null) {
                    component.owner.components.Remove(component);
                } else if (component is Transform transform) {
                    transform.gameObject.destroyed = true;
                    objects.Remove(transform.gameObject);
                }
            }
            gameObject?.transform.parentTransform?.children.Remove(gameObject.transform);
        }
    }

    public static class Time {

        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode { LeftArrow, RightArrow }

    public static class Input {

        public static bool GetKey(KeyCode key) => Engine.keys.Contains(key);

        /// <summary>True in the frame the key went down.</summary>
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);

        public static bool GetMouseButton(int button) => button == 0 && Engine.pointerDown;

        /// <summary>The host has a mouse and no touch screen.</summary>
        public static int touchCount => 0;
    }

    public enum RuntimePlatform { LinuxPlayer, WebGLPlayer }

    public static class Application {

        /// <summary>The host is a console program, not a web player.</summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    }

    public static class Physics2D {

        /// <summary>Collider bounds are computed from the transforms when read, so they are always in step.</summary>
        public static void SyncTransforms() {
        }
    }

    public static class Debug {

        public static void Log(object message, Object context = null) {
            Console.WriteLine(message);
        }

        public static void LogError(object message, Object context = null) {
            Console.WriteLine("error: " + message);
        }
    }

    public static class Random {

        private static readonly System.Random random = new System.Random();

        /// <summary>An int from min up to max, max excluded.</summary>
        public static int Range(int min, int max) => max > min ? random.Next(min, max) : min;

        /// <summary>A float from 0 to 1, both included.</summary>
        public static float value => (float)random.NextDouble();

        /// <summary>A float from min to max, both included.</summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }
}

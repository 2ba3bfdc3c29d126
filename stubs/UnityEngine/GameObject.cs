// Stand-in for the Unity engine's GameObject, Component, Behaviour and Transform: a scene of objects with
// active flags, components and a hierarchy of local positions, rotations and scales.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    public sealed class GameObject : Object {

        [NonSerialized] internal bool activeFlag = true;
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] private Transform ownTransform;

        public GameObject(string name) {
            this.name = name;
            ownTransform = new Transform();
            ownTransform.owner = this;
            components.Add(ownTransform);
            Engine.objects.Add(this);
        }

        /// <summary>An object with those components; RectTransform takes the place of the Transform.</summary>
        public GameObject(string name, params Type[] components) : this(name) {
            foreach (Type type in components) {
                if (type == typeof(RectTransform)) {
                    UseRectTransform();
                } else {
                    Add((Component)Activator.CreateInstance(type, true));
                }
            }
        }

        public Transform transform => ownTransform;

        public bool activeSelf => activeFlag;

        public bool activeInHierarchy => activeFlag && (ownTransform.parentTransform is null || ownTransform.parentTransform.gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            if (activeFlag != value) {
                activeFlag = value;
                Engine.Refresh(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)Add((T)Activator.CreateInstance(typeof(T), true));

        public T GetComponent<T>() {
            foreach (Component component in components) {
                if (component is T found && !component.destroyed) {
                    return found;
                }
            }
            return default;
        }

        /// <summary>The first T on this object or its children, depth first, among active objects.</summary>
        public T GetComponentInChildren<T>() {
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject gameObject, bool includeInactive, List<T> found) {
            if (!includeInactive && !gameObject.activeInHierarchy) {
                return;
            }
            foreach (Component component in gameObject.components) {
                if (component is T match && !component.destroyed) {
                    found.Add(match);
                }
            }
            foreach (Transform child in gameObject.transform.children) {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        private Component Add(Component component) {
            component.owner = this;
            components.Add(component);
            component.OnAdded();
            Engine.Refresh(this);
            return component;
        }

        /// <summary>Puts a RectTransform in the place of the Transform, as UI components need.</summary>
        internal void UseRectTransform() {
            if (ownTransform is RectTransform) {
                return;
            }
            Transform old = ownTransform;
            RectTransform rect = new RectTransform { owner = this, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            rect.parentTransform = old.parentTransform;
            if (rect.parentTransform is not null) {
                rect.parentTransform.children[rect.parentTransform.children.IndexOf(old)] = rect;
            }
            foreach (Transform child in old.children) {
                child.parentTransform = rect;
                rect.children.Add(child);
            }
            components[components.IndexOf(old)] = rect;
            ownTransform = rect;
        }
    }

    public class Component : Object {

        [NonSerialized] internal GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner.transform;

        public override string name {
            get { return owner.name; }
            set { owner.name = value; }
        }

        internal override bool IsDestroyed => destroyed || owner is null || owner.destroyed;

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);

        /// <summary>Called once when AddComponent puts the component on its object.</summary>
        internal virtual void OnAdded() {
        }
    }

    public class Behaviour : Component {

        private bool enabledFlag = true;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;
        [NonSerialized] internal bool wasOn;

        public bool enabled {
            get { return enabledFlag; }
            set {
                if (enabledFlag != value) {
                    enabledFlag = value;
                    Engine.Refresh(this);
                }
            }
        }

        public bool isActiveAndEnabled => enabledFlag && !IsDestroyed && owner.activeInHierarchy;

        /// <summary>The engine's own per-frame work of a built-in component, done while it is active and enabled.</summary>
        internal virtual void Tick(float deltaTime) {
        }
    }

    /// <summary>
    /// Only Self exists here, as 0, so every turn is about the local axes; Unity's Space also has
    /// World, with World as 0 and Self as 1.
    /// </summary>
    public enum Space { Self }

    public class Transform : Component {

        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => parentTransform;

        public int childCount => children.Count;

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        public Vector3 position {
            get { return parentTransform is null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return parentTransform is null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 localEulerAngles => localRotation.eulerAngles;

        public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 point) {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentTransform is null ? inParent : parentTransform.TransformPoint(inParent);
        }

        /// <summary>The direction and length of a local vector in the world, without the position.</summary>
        public Vector3 TransformVector(Vector3 vector) => TransformPoint(vector) - TransformPoint(Vector3.zero);

        public Vector3 InverseTransformPoint(Vector3 point) {
            Vector3 inParent = parentTransform is null ? point : parentTransform.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(localRotation) * (inParent - localPosition), localScale);
        }

        /// <summary>The world box around a local box carried through the transform.</summary>
        internal Bounds WorldBounds(Bounds local) {
            Bounds world = new Bounds(TransformPoint(local.min), Vector3.zero);
            for (int corner = 1; corner < 8; corner++) {
                Vector3 point = new Vector3((corner & 1) == 0 ? local.min.x : local.max.x, (corner & 2) == 0 ? local.min.y : local.max.y, (corner & 4) == 0 ? local.min.z : local.max.z);
                world.Encapsulate(new Bounds(TransformPoint(point), Vector3.zero));
            }
            return world;
        }

        /// <summary>True for this transform and for those below the other one.</summary>
        public bool IsChildOf(Transform other) {
            for (Transform t = this; t is not null; t = t.parentTransform) {
                if (t == other) {
                    return true;
                }
            }
            return false;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>Turns by those angles, around the local axes.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public void SetParent(Transform newParent, bool worldPositionStays) {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
                localScale = Divide(worldScale, newParent is null ? Vector3.one : newParent.lossyScale);
            }
            Engine.Refresh(gameObject);
        }

        private static Vector3 Divide(Vector3 value, Vector3 by) {
            return new Vector3(by.x == 0f ? 0f : value.x / by.x, by.y == 0f ? 0f : value.y / by.y, by.z == 0f ? 0f : value.z / by.z);
        }
    }
}

// Stand-in for the Unity engine's Object: names, the destroyed-equals-null rule, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

    public enum HideFlags { None, HideInHierarchy }

    public class Object {

        [NonSerialized] internal bool destroyed;
        public HideFlags hideFlags;
        private string objectName = "";

        public virtual string name {
            get { return objectName; }
            set { objectName = value; }
        }

        internal virtual bool IsDestroyed => destroyed;

        public static bool operator ==(Object a, Object b) {
            bool aNull = a is null || a.IsDestroyed;
            bool bNull = b is null || b.IsDestroyed;
            // Two different destroyed objects compare equal in this stub, because each side counts
            // as null; Unity compares their instance IDs in that case, so there they are unequal.
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsDestroyed;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Destroys at the end of the frame, as the engine does, or after that delay.</summary>
        public static void Destroy(Object obj, float t = 0f) {
            if (obj is not null) {
                Engine.destroyQueue.Add((obj, Engine.time + t));
            }
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
            T clone = Clone(original, parent);
            Transform transform = TransformOf(clone);
            transform.position = position;
            transform.rotation = rotation;
            Engine.Refresh(transform.gameObject);
            return clone;
        }

        /// <summary>A copy under that parent, keeping the original's local position, rotation and scale.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        /// <summary>A copy under that parent; worldPositionStays keeps the original's place in the world.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object {
            T clone = Clone(original, worldPositionStays ? null : parent);
            Transform transform = TransformOf(clone);
            if (worldPositionStays) {
                Transform source = TransformOf(original);
                transform.localPosition = source.position;
                transform.localRotation = source.rotation;
                transform.localScale = source.lossyScale;
                transform.SetParent(parent, true);
            }
            Engine.Refresh(transform.gameObject);
            return clone;
        }

        private static Transform TransformOf(Object obj) => ((obj as GameObject) ?? (obj as Component).gameObject).transform;

        /// <summary>Copies the hierarchy of a GameObject or a component's GameObject. References that
        /// lead inside the original point at the copy's own objects; event subscribers are not copied.</summary>
        internal static T Clone<T>(T original, Transform parent) where T : Object {
            GameObject source = (original as GameObject) ?? (original as Component).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(source, parent, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map) {
                if (pair.Key is Component && !(pair.Key is Transform)) {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map) {
            GameObject copy = new GameObject(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.activeFlag = source.activeFlag;
            copy.hideFlags = source.hideFlags;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.SetParent(parent, false);
            foreach (Component component in source.components) {
                if (!(component is Transform)) {
                    Component added = (Component)Activator.CreateInstance(component.GetType(), true);
                    added.owner = copy;
                    copy.components.Add(added);
                    map[component] = added;
                }
            }
            foreach (Transform child in source.transform.children.ToArray()) {
                CloneTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map) {
            for (Type type = source.GetType(); type != null && type != typeof(object); type = type.BaseType) {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    // Private fields are copied here unless marked NonSerialized, unlike Unity,
                    // which copies only serialized fields, so in a Unity clone a private field
                    // without SerializeField keeps its initial value.
                    if (!field.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(field.FieldType)) {
                        field.SetValue(target, CopyValue(field.GetValue(source), map));
                    }
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map) {
            if (value == null || value is string || value.GetType().IsValueType) {
                return value;
            }
            if (value is Object) {
                return map.TryGetValue(value, out object mapped) ? mapped : value;
            }
            if (value is Array array) {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType) {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            if (Attribute.IsDefined(value.GetType(), typeof(SerializableAttribute)) && !(value is Delegate)) {
                object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(value.GetType());
                CopyFields(value, copy, map);
                return copy;
            }
            // Other reference values, such as a dictionary, end up shared between the original and
            // the copy here; Unity does not serialize such types, so a Unity clone does not share
            // them.
            return value;
        }
    }
}

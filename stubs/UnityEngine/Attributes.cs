// Stand-in for the Unity engine's inspector attributes: they mark fields for the editor and change
// nothing at run time.
using System;

namespace UnityEngine {

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute {
    }

    /// <summary>
    /// Unlike Unity's PropertyAttribute, this stub has no order property, which in Unity sets the
    /// order that several decorator drawers on one field are drawn in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute {
    }

    public sealed class HeaderAttribute : PropertyAttribute {

        public readonly string header;

        public HeaderAttribute(string header) {
            this.header = header;
        }
    }

    public sealed class TooltipAttribute : PropertyAttribute {

        public readonly string tooltip;

        public TooltipAttribute(string tooltip) {
            this.tooltip = tooltip;
        }
    }

    public sealed class MinAttribute : PropertyAttribute {

        public readonly float min;

        public MinAttribute(float min) {
            this.min = min;
        }
    }

    public sealed class RangeAttribute : PropertyAttribute {

        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max) {
            this.min = min;
            this.max = max;
        }
    }
}

namespace UnityEngine.Serialization {

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute {

        public FormerlySerializedAsAttribute(string oldName) {
            this.oldName = oldName;
        }

        public string oldName { get; }
    }
}

// Stand-in for the Unity engine's 2D colliders: no physics is simulated; a collider has world bounds
// that follow its transform, and the mouse messages go to the front-most one under the pointer.
namespace UnityEngine {

    public abstract class Collider2D : Behaviour {

        public Vector2 offset { get; set; }

        public abstract Bounds bounds { get; }

        /// <summary>Fits the sprite of the object, as the engine does when the collider is added.</summary>
        internal override void OnAdded() {
            Sprite sprite = GetComponent<SpriteRenderer>()?.sprite;
            if (sprite != null) {
                offset = sprite.bounds.center;
                Fit(sprite.bounds.extents);
            }
        }

        /// <summary>Takes the size of a sprite of those half sizes.</summary>
        private protected abstract void Fit(Vector3 extents);
    }

    public class BoxCollider2D : Collider2D {

        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        /// <summary>The world box around the transformed rectangle.</summary>
        public override Bounds bounds => transform.WorldBounds(new Bounds(offset, size));

        private protected override void Fit(Vector3 extents) => size = 2f * extents;
    }

    public class CircleCollider2D : Collider2D {

        public float radius { get; set; } = 0.5f;

        /// <summary>The world box around the circle, scaled by the larger of the x and y scales.</summary>
        public override Bounds bounds {
            get {
                Vector3 scale = transform.lossyScale;
                float worldRadius = radius * System.Math.Max(System.Math.Abs(scale.x), System.Math.Abs(scale.y));
                return new Bounds(transform.TransformPoint(offset), new Vector3(2f * worldRadius, 2f * worldRadius, 0f));
            }
        }

        private protected override void Fit(Vector3 extents) => radius = System.Math.Max(extents.x, extents.y);
    }

    public enum RigidbodyType2D { Dynamic }

    /// <summary>No physics is simulated: the values are kept.</summary>
    public class Rigidbody2D : Component {

        public RigidbodyType2D bodyType { get; set; }
        public bool simulated { get; set; } = true;
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
    }
}

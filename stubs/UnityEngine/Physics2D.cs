// Stand-in for the Unity engine's 2D colliders: no physics is simulated; a collider has world bounds
// that follow its transform, and the mouse messages go to the front-most one under the pointer.
namespace UnityEngine {

    public abstract class Collider2D : Behaviour {

        public abstract Bounds bounds { get; }
    }

    public class BoxCollider2D : Collider2D {

        public Vector2 offset { get; set; }
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        /// <summary>The world box around the four corners of the transformed rectangle.</summary>
        public override Bounds bounds {
            get {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                for (int corner = 0; corner < 4; corner++) {
                    Vector3 local = new Vector3(offset.x + size.x * ((corner & 1) - 0.5f), offset.y + size.y * ((corner >> 1) - 0.5f), 0f);
                    Vector3 world = transform.TransformPoint(local);
                    min = new Vector3(System.Math.Min(min.x, world.x), System.Math.Min(min.y, world.y), System.Math.Min(min.z, world.z));
                    max = new Vector3(System.Math.Max(max.x, world.x), System.Math.Max(max.y, world.y), System.Math.Max(max.z, world.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        /// <summary>Fits the sprite of the object, as the engine does when the collider is added.</summary>
        internal override void OnAdded() {
            Sprite sprite = GetComponent<SpriteRenderer>()?.sprite;
            if (sprite != null) {
                offset = sprite.bounds.center;
                size = sprite.bounds.size;
            }
        }
    }
}

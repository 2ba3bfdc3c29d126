// Stand-in for the Unity engine's sprites and renderers: nothing is drawn; a sprite has a size in world
// units, from its rectangle in pixels and its pixels per unit, around its pivot.
namespace UnityEngine {

    public enum TextureFormat { RGBA32 }

    public class Texture : Object {

        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture {

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object {

        private Rect rect;
        private Vector2 pivot;
        private float pixelsPerUnit;

        /// <summary>A sprite of that part of the texture; pivot runs from 0 to 1 across the rectangle.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
            return new Sprite { rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }

        /// <summary>Local bounds: the rectangle in world units, placed around the pivot.</summary>
        public Bounds bounds {
            get {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                return new Bounds(new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f), size);
            }
        }
    }

    public class Renderer : Component {

        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer {

        public Sprite sprite { get; set; }
    }
}

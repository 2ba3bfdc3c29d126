// Stand-in for the Unity engine's textures, sprites, materials, meshes, renderers and cameras: nothing
// is drawn. A sprite has a size in world units, from its rectangle in pixels and its pixels per unit,
// around its pivot; renderers have world bounds that follow their transforms; the rest keep their values.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum SpriteMeshType { FullRect }

    public enum SpriteMaskInteraction { None, VisibleInsideMask }

    public class Texture : Object {

        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture {

        private static Texture2D white;
        private Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
            this.width = width;
            this.height = height;
        }

        private Color[] Pixels => pixels ??= new Color[width * height];

        /// <summary>A 4×4 white texture.</summary>
        public static Texture2D whiteTexture {
            get {
                if (white == null) {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    white.SetPixels(Array.ConvertAll(white.Pixels, _ => Color.white));
                }
                return white;
            }
        }

        public void SetPixel(int x, int y, Color color) {
            Pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors) {
            Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length));
        }

        /// <summary>Uploads the pixels to the graphics card; here they are already all there is.</summary>
        public void Apply() {
        }
    }

    public class Sprite : Object {

        private Vector2 normalizedPivot;

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public float pixelsPerUnit { get; private set; }

        /// <summary>The pivot in pixels from the rectangle's bottom left.</summary>
        public Vector2 pivot => new Vector2(normalizedPivot.x * rect.width, normalizedPivot.y * rect.height);

        /// <summary>A sprite of that part of the texture; pivot runs from 0 to 1 across the rectangle.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
            return new Sprite { texture = texture, rect = rect, normalizedPivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) {
            return Create(texture, rect, pivot, pixelsPerUnit);
        }

        /// <summary>Local bounds: the rectangle in world units, placed around the pivot.</summary>
        public Bounds bounds {
            get {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                return new Bounds(new Vector3((0.5f - normalizedPivot.x) * size.x, (0.5f - normalizedPivot.y) * size.y, 0f), size);
            }
        }
    }

    public class Shader : Object {

        private static readonly List<string> properties = new List<string>();

        /// <summary>The shader of that name.</summary>
        public static Shader Find(string name) => new Shader { name = name };

        /// <summary>A number for a property name, the same for the same name.</summary>
        public static int PropertyToID(string name) {
            int id = properties.IndexOf(name);
            if (id < 0) {
                properties.Add(name);
                id = properties.Count - 1;
            }
            return id;
        }
    }

    public class Material : Object {

        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public Material(Shader shader) {
            this.shader = shader;
        }

        /// <summary>A copy of the material: its shader, texture and properties.</summary>
        public Material(Material source) {
            shader = source.shader;
            mainTexture = source.mainTexture;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; }

        public Texture mainTexture { get; set; }

        public void CopyPropertiesFromMaterial(Material source) {
            foreach (KeyValuePair<int, object> value in source.values) {
                values[value.Key] = value.Value;
            }
        }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

        public void SetFloat(int nameID, float value) => values[nameID] = value;

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);

        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
    }

    public class Mesh : Object {

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; }
        public Color[] colors { get; set; }
        public Bounds bounds { get; private set; }

        /// <summary>The box around the vertices.</summary>
        public void RecalculateBounds() {
            Bounds around = new Bounds(vertices.Length > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 vertex in vertices) {
                around.Encapsulate(new Bounds(vertex, Vector3.zero));
            }
            bounds = around;
        }
    }

    public class MeshFilter : Component {

        public Mesh sharedMesh { get; set; }
    }

    /// <summary>Sorting layers by name; a layer's value is its place in the list, Default first.</summary>
    public struct SortingLayer {

        private static readonly List<string> layers = new List<string> { "Default" };

        internal static int NameToID(string name) {
            if (!layers.Contains(name)) {
                layers.Add(name);
            }
            return layers.IndexOf(name);
        }

        public static int GetLayerValueFromID(int id) => id >= 0 && id < layers.Count ? id : 0;
    }

    public class Renderer : Component {

        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public Material sharedMaterial { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        public string sortingLayerName {
            set { sortingLayerID = SortingLayer.NameToID(value); }
        }

        /// <summary>World bounds: those of the sprite that gives it its shape; without one, none beyond its position.</summary>
        public virtual Bounds bounds => Shape == null ? new Bounds(transform.position, Vector3.zero) : transform.WorldBounds(Shape.bounds);

        /// <summary>The sprite that gives the renderer its shape, where it has one.</summary>
        private protected virtual Sprite Shape => null;
    }

    public class SpriteRenderer : Renderer {

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }

        private protected override Sprite Shape => sprite;
    }

    public class SpriteMask : Renderer {

        public Sprite sprite { get; set; }
        public float alphaCutoff { get; set; } = 0.2f;
        public bool isCustomRangeActive { get; set; }
        public int frontSortingLayerID { get; set; }
        public int frontSortingOrder { get; set; }
        public int backSortingLayerID { get; set; }
        public int backSortingOrder { get; set; }

        private protected override Sprite Shape => sprite;
    }

    public class MeshRenderer : Renderer {

        public override Bounds bounds {
            get {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh == null ? base.bounds : transform.WorldBounds(mesh.bounds);
            }
        }
    }

    public class LineRenderer : Renderer {

        private Vector3[] positions = new Vector3[0];

        public int positionCount {
            get { return positions.Length; }
            set { Array.Resize(ref positions, value); }
        }

        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCornerVertices { get; set; }

        public void SetPositions(Vector3[] points) {
            Array.Copy(points, positions, Math.Min(points.Length, positions.Length));
        }
    }

    public class TrailRenderer : Renderer {

        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float minVertexDistance { get; set; } = 0.1f;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }

        /// <summary>Drops the trail drawn so far; no trail is drawn here.</summary>
        public void Clear() {
        }
    }

    public class Camera : Behaviour {

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get; set; } = 16f / 9f;

        /// <summary>For an orthographic camera looking along +z: viewport 0..1 across the view, z the
        /// distance in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position) {
            Vector3 at = transform.position;
            return new Vector3(at.x + (position.x - 0.5f) * 2f * orthographicSize * aspect, at.y + (position.y - 0.5f) * 2f * orthographicSize, at.z + position.z);
        }
    }
}

namespace UnityEngine.Rendering {

    public class SortingGroup : Behaviour {

        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }
}

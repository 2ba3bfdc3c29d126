using System.Reflection;
using EduUtils.GameUtil;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>What the scenes build with, as the editor would have made it: objects under a root,
    /// blank sprites with a size, clips with a name and a length, and private serialized fields.</summary>
    internal static class Scene {

        private const float PixelsPerUnit = 100f;

        /// <summary>The material the editor gives every SpriteRenderer.</summary>
        private static readonly Material SpritesDefault = new Material(Shader.Find("Sprites/Default"));

        /// <summary>The root of a scene, inactive until the scene is built; activating it runs Awake and
        /// OnEnable, as a scene load does.</summary>
        internal static GameObject Root(string name) {
            GameObject root = new GameObject(name);
            root.SetActive(false);
            return root;
        }

        /// <summary>An inactive root for prefabs, which never run themselves; their copies do.</summary>
        internal static Transform Prefabs() => Root("prefabs").transform;

        internal static GameObject Add(string name, Transform parent, float x = 0f, float y = 0f) {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent, false);
            gameObject.transform.localPosition = new Vector3(x, y, 0f);
            return gameObject;
        }

        /// <summary>A blank sprite of that name and size in world units, pivot in the middle.</summary>
        internal static Sprite Blank(string name, float width, float height) {
            Texture2D texture = new Texture2D((int)(width * PixelsPerUnit), (int)(height * PixelsPerUnit), TextureFormat.RGBA32, false);
            Sprite sprite = UnityEngine.Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), PixelsPerUnit);
            sprite.name = name;
            return sprite;
        }

        /// <summary>A SpriteRenderer showing a blank sprite of that name and size in world units.</summary>
        internal static SpriteRenderer Sprite(GameObject gameObject, string spriteName, float width, float height) {
            return Sprite(gameObject, Blank(spriteName, width, height));
        }

        /// <summary>A SpriteRenderer showing that sprite.</summary>
        internal static SpriteRenderer Sprite(GameObject gameObject, Sprite sprite) {
            SpriteRenderer renderer = gameObject.AddComponent<SpriteRenderer>();
            renderer.sprite = sprite;
            renderer.sharedMaterial = SpritesDefault;
            return renderer;
        }

        /// <summary>A clickable object: a sprite with a BoxCollider2D fitted to it.</summary>
        internal static GameObject Button(string name, Transform parent, float x, float y, string spriteName, float width, float height) {
            GameObject button = Add(name, parent, x, y);
            Sprite(button, spriteName, width, height);
            button.AddComponent<BoxCollider2D>();
            return button;
        }

        /// <summary>An ObjectSequence with one child a sprite, each named after its sprite.</summary>
        internal static ObjectSequence Sequence(string name, Transform parent, string[] sprites, float width, float height, float x = 0f, float y = 0f) {
            return Sequence(name, parent, System.Array.ConvertAll(sprites, sprite => Blank(sprite, width, height)), x, y);
        }

        /// <summary>An ObjectSequence with one child a sprite, each named after its sprite; sequences
        /// that list the same artwork share these Sprite objects.</summary>
        internal static ObjectSequence Sequence(string name, Transform parent, Sprite[] sprites, float x = 0f, float y = 0f) {
            ObjectSequence sequence = Add(name, parent, x, y).AddComponent<ObjectSequence>();
            sequence.children = new GameObject[sprites.Length];
            for (int i = 0; i < sprites.Length; i++) {
                sequence.children[i] = Add(sprites[i].name, sequence.transform);
                Sprite(sequence.children[i], sprites[i]);
            }
            return sequence;
        }

        /// <summary>An Animator whose controller has those states, each a clip of that many seconds.</summary>
        internal static Animator Animator(GameObject gameObject, float seconds, params string[] states) {
            Animator animator = gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = new RuntimeAnimatorController(System.Array.ConvertAll(states, state => Animation(state, seconds)));
            return animator;
        }

        internal static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

        internal static AnimationClip Animation(string name, float seconds) => new AnimationClip { name = name, length = seconds };

        /// <summary>Sets a field as the serializer would, private [SerializeField] ones included.</summary>
        internal static void Set(object target, string field, object value) {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>A LifeHUD at the top left with that many hearts.</summary>
        internal static LifeHUD Lives(Transform parent, int count) {
            GameObject hud = Add("lifeHUD", parent, -7f, 4.5f);
            SpriteRenderer[] hearts = new SpriteRenderer[count];
            for (int i = 0; i < count; i++) {
                hearts[i] = Sprite(Add("hearts[" + i + "]", hud.transform, 0.6f * i), "inima", 0.5f, 0.5f);
            }
            LifeHUD lifeHUD = hud.AddComponent<LifeHUD>();
            lifeHUD.hearts = hearts;
            return lifeHUD;
        }

        /// <summary>An effect prefab: a particle system lasting that long, with its cleaner.</summary>
        internal static ParticleSystemCleaner Effect(string name, Transform prefabs, float seconds) {
            GameObject effect = Add(name, prefabs);
            ParticleSystem.MainModule main = effect.AddComponent<ParticleSystem>().main;
            main.duration = seconds;
            main.startLifetime = seconds;
            return effect.AddComponent<ParticleSystemCleaner>();
        }
    }
}

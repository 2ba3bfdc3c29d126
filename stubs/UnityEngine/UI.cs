// Stand-in for the Unity engine's UI namespace: its graphics hold their values and draw nothing.
namespace UnityEngine.UI {

    public class Graphic : Behaviour {

        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => transform as RectTransform;

        internal override void OnAdded() => gameObject.UseRectTransform();
    }

    public class Image : Graphic {

        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class Outline : Behaviour {

        public Color effectColor { get; set; }
        public Vector2 effectDistance { get; set; }
    }
}

// Stand-in for the Unity engine's canvas types: plain values, as nothing is drawn.
namespace UnityEngine {

    /// <summary>
    /// Lacks ScreenSpaceCamera, so WorldSpace is 1 here, unlike Unity, where it is 2.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, WorldSpace }

    public class RectTransform : Transform {

        public Vector2 anchoredPosition { get; set; }
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public class Canvas : Behaviour {

        public RenderMode renderMode { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        internal override void OnAdded() => gameObject.UseRectTransform();
    }

    public class CanvasGroup : Behaviour {

        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }
}

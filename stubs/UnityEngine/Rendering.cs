// Stand-in for the Unity engine's rendering components (Unity engine): renderers, cameras and canvases as
// plain state. Nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public partial class Renderer : Component
    {
        Material sharedMaterialValue;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        /// <summary>Each renderer gets its own material on first use, as Unity instantiates it.</summary>
        public Material material
        {
            get { return sharedMaterialValue ?? (sharedMaterialValue = new Material()); }
            set { sharedMaterialValue = value; }
        }
    }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }
    }

    public partial class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public RenderMode renderMode { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        /// <summary>
        /// Does nothing here, whereas Unity brings the layout and geometry of every canvas up to
        /// date.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

// Stand-in for UnityEngine.UI: Graphic, Image, CanvasRenderer and CanvasUpdateRegistry. Nothing
// is drawn; an Image only holds its sprite.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public RectTransform rectTransform
        {
            get { return (RectTransform)transform; }
        }

        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }

        public bool preserveAspect { get; set; }
    }

    public class CanvasRenderer : Component
    {
    }

    /// <summary>
    /// Frame.Play regenerates changed texts inside a graphics rebuild; there is no layout pass.
    /// </summary>
    public static class CanvasUpdateRegistry
    {
        internal static bool rebuildingGraphics;

        public static bool IsRebuildingGraphics()
        {
            return rebuildingGraphics;
        }

        public static bool IsRebuildingLayout()
        {
            return false;
        }
    }
}

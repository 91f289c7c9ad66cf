// Stand-in for the Unity engine's Canvas: the root of a UI tree, with its render mode and the scale its CanvasScaler sets; it draws nothing.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Canvas()
        {
            EventSystems.UIBehaviour.RequireRectTransform(gameObject);
        }

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        public float scaleFactor { get; set; } = 1f;
    }
}

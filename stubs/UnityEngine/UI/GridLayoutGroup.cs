// Stand-in for the Unity engine's GridLayoutGroup: a grid layout's cell size and spacing (settings only).
namespace UnityEngine.UI
{
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        public Vector2 spacing { get; set; } = Vector2.zero;
    }
}

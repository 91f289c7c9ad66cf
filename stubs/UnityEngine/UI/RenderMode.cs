// Stand-in for the Unity engine's RenderMode: where a Canvas is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        WorldSpace = 2
    }
}

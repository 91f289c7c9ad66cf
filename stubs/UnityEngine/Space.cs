// Stand-in for the Unity engine's Space: whether a Transform call works in world or local axes.
namespace UnityEngine
{
    public enum Space
    {
        Self = 1
    }
}

// Stand-in for the Unity engine's VerticalWrapMode: whether text is cut at its rectangle's height or runs past it.
namespace UnityEngine
{
    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }
}

// Stand-in for the Unity engine's HorizontalWrapMode: whether text wraps at its rectangle's width or runs past it.
namespace UnityEngine
{
    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }
}

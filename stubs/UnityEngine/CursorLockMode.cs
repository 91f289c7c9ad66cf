// Stand-in for the Unity engine's CursorLockMode: whether the pointer is held in the window.
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }
}

// Stand-in for the Unity engine's CursorMode: whether a custom cursor is drawn by the system or by the engine.
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto = 0
    }
}

// Stand-in for the Unity engine's UnityEngine.Rendering.ShadowCastingMode: whether a renderer casts shadows.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}

// Stand-in for the Unity engine's LightShadows: how a light casts shadows.
namespace UnityEngine
{
    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }
}

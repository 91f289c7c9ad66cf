// Stand-in for the Unity engine's ShadowResolution: the size of shadow maps.
namespace UnityEngine
{
    public enum ShadowResolution
    {
        Medium = 1,
        High = 2,
        VeryHigh = 3
    }
}

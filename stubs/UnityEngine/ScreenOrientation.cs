// Stand-in for the Unity engine's ScreenOrientation: how the screen is turned.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        LandscapeLeft = 3
    }
}

// Stand-in for the Unity engine's CameraClearFlags: what a camera clears before drawing.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Nothing = 4
    }
}

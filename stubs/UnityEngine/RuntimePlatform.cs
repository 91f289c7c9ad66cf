// Stand-in for the Unity engine's RuntimePlatform: the platforms the code tells apart.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        WebGLPlayer = 17,
        tvOS = 31
    }
}

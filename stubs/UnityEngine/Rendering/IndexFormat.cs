// Stand-in for the Unity engine's UnityEngine.Rendering.IndexFormat: the width of a mesh's indices.
namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}

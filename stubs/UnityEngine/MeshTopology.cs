// Stand-in for the Unity engine's MeshTopology: how a mesh's indices form primitives.
namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }
}

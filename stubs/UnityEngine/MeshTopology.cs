// Stand-in for the Unity engine's MeshTopology: how a mesh's indices form primitives.
namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0
    }
}

// Stand-in for the Unity engine's MeshFilter: holds the mesh a MeshRenderer would draw.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}

// Stand-in for the Unity engine's MeshCollider: holds its mesh; there is no physics here.
namespace UnityEngine
{
    public class MeshCollider : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}

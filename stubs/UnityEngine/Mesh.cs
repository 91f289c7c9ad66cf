// Stand-in for the Unity engine's Mesh: keeps vertices and indices; nothing is uploaded or drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private int[] indices = new int[0];

        public Vector3[] vertices { get; set; } = new Vector3[0];

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public MeshTopology topology { get; private set; } = MeshTopology.Triangles;

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            this.indices = indices ?? new int[0];
            this.topology = topology;
        }
    }
}

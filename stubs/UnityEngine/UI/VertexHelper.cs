// Stand-in for the Unity engine's VertexHelper: the mesh a Graphic builds; it only counts the vertices and triangle indices added.
namespace UnityEngine.UI
{
    public class VertexHelper
    {
        public int currentVertCount { get; private set; }

        public int currentIndexCount { get; private set; }

        public void Clear()
        {
            currentVertCount = 0;
            currentIndexCount = 0;
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            currentVertCount++;
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            currentIndexCount += 3;
        }
    }
}

// Stand-in for the Unity engine's MeshRenderer: the renderer of a MeshFilter's mesh; draws nothing.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}

// Stand-in for the Unity engine's SkinnedMeshRenderer: a renderer bound to a skeleton; keeps its bones and draws nothing.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];

        public Transform rootBone { get; set; }
    }
}

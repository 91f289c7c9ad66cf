// Stand-in for the Unity engine's LOD: one detail level of a LODGroup and the renderers it shows.
namespace UnityEngine
{
    public struct LOD
    {
        public Renderer[] renderers;
    }
}

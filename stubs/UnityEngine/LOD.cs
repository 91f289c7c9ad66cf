// Stand-in for the Unity engine's LOD: one detail level of a LODGroup and the renderers it shows.
namespace UnityEngine
{
    public struct LOD
    {
        public float screenRelativeTransitionHeight;

        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }
}

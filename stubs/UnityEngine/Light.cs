// Stand-in for the Unity engine's Light: keeps its type, colour, intensity, shadows and culling mask; lights nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public float intensity { get; set; } = 1f;

        public LightShadows shadows { get; set; } = LightShadows.None;

        public float shadowStrength { get; set; } = 1f;

        public int cullingMask { get; set; } = -1;
    }
}

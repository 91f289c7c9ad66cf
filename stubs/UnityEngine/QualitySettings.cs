// Stand-in for the Unity engine's QualitySettings: keeps the quality level and shadow settings; nothing is rendered.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

        public static float shadowDistance { get; set; } = 150f;

        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;

        public static int shadowCascades { get; set; } = 4;

        // The level SetQualityLevel chose last.
        public static int Level { get; private set; }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            Level = index;
        }
    }
}

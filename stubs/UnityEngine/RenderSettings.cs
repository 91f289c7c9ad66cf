// Stand-in for the Unity engine's RenderSettings: the scene's skybox and ambient light values, kept and not drawn.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Material skybox { get; set; }

        public static float ambientIntensity { get; set; } = 1f;
    }
}

// Stand-in for the Unity engine's Screen: the player window's size and mode; the host (the Player) sets the size, 1920x1080 by default.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static bool fullScreen { get; set; }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        // The desktop's resolution: what the window may grow to.
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        // A desktop window has no notch: the whole screen is safe.
        public static Rect safeArea => new Rect(0f, 0f, width, height);

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}

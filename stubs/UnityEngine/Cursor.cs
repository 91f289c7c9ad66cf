// Stand-in for the Unity engine's Cursor: the mouse pointer's look and lock; it keeps what it is given and draws nothing.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        // The texture set last (null: the system arrow), its hot spot and mode.
        public static Texture2D Texture { get; private set; }

        public static Vector2 HotSpot { get; private set; }

        public static CursorMode Mode { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Texture = texture;
            HotSpot = hotspot;
            Mode = cursorMode;
        }
    }
}

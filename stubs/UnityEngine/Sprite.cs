// Stand-in for the Unity engine's Sprite: an image asset; art is not shipped, so every sprite is a blank placeholder.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, border = border };
        }
    }
}

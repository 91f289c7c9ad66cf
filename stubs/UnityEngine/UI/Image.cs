// Stand-in for the Unity engine's Image: a Graphic showing a sprite; it keeps the sprite and how it would be drawn and filled.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod
        {
            Radial360 = 4
        }

        public enum Origin360
        {
            Right = 1,
            Top = 2
        }

        public Sprite sprite { get; set; }

        public Type type { get; set; } = Type.Simple;

        public bool preserveAspect { get; set; }

        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        public float fillAmount { get; set; } = 1f;

        public bool fillClockwise { get; set; } = true;

        public int fillOrigin { get; set; }

        public bool useSpriteMesh { get; set; }
    }
}

// Stand-in for the Unity engine's Texture2D: a blank 2D image of a given size (art is not shipped, so no pixels are kept).
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height)
        {
        }

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        // Pixels written by the code are not kept either: nothing is drawn.
        public void SetPixel(int x, int y, Color color)
        {
        }

        // A blank image: every pixel reads as clear.
        public Color[] GetPixels()
        {
            return new Color[width * height];
        }

        public void SetPixels(Color[] colors)
        {
        }

        public bool Reinitialize(int width, int height)
        {
            this.width = width;
            this.height = height;
            return true;
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }
}

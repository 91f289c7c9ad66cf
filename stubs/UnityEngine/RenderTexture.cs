// Stand-in for the Unity engine's RenderTexture: a texture a camera renders into; it keeps its size and settings and holds no pixels.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public int antiAliasing { get; set; } = 1;

        // Nothing is made on a graphics card: creating succeeds and releasing frees nothing.
        public bool Create()
        {
            return true;
        }

        public void Release()
        {
        }
    }
}

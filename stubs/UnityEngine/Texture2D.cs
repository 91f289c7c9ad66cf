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
    }
}

// Stand-in for the Unity engine's Texture: the base of image assets; it keeps a size and holds no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }
    }
}

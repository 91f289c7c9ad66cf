// Stand-in for the Unity engine's RawImage: a Graphic showing a texture; it keeps the texture.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}

// Stand-in for the Unity engine's Sprite: an image asset; art is not shipped, so every sprite is a blank placeholder.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}

// Stand-in for the Unity engine's MaskableGraphic: a Graphic that a Mask can clip.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}

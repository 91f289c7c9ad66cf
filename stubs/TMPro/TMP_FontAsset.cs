// Stand-in for TextMesh Pro's TMP_FontAsset: a font asset; fonts are not shipped, so every font is a blank placeholder.
namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
    }
}

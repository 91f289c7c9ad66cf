// Stand-in for TextMesh Pro's TMP_Settings: the global settings, of which the program uses the fallback font list.
using System.Collections.Generic;

namespace TMPro
{
    public static class TMP_Settings
    {
        public static List<TMP_FontAsset> fallbackFontAssets { get; } = new List<TMP_FontAsset>();
    }
}

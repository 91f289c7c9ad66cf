// Stand-in for TextMesh Pro's FontStyles: the styles a text can be set in.
using System;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0x0,
        Italic = 0x2,
        Underline = 0x4
    }
}

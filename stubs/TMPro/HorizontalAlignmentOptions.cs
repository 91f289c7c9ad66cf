// Stand-in for TextMesh Pro's HorizontalAlignmentOptions: the horizontal part of a text's alignment (the low byte of TextAlignmentOptions).
namespace TMPro
{
    public enum HorizontalAlignmentOptions
    {
        Left = 0x1,
        Center = 0x2,
        Right = 0x4
    }
}

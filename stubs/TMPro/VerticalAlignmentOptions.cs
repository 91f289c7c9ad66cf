// Stand-in for TextMesh Pro's VerticalAlignmentOptions: the vertical part of a text's alignment (the high byte of TextAlignmentOptions).
namespace TMPro
{
    public enum VerticalAlignmentOptions
    {
        Top = 0x100,
        Middle = 0x200,
        Bottom = 0x400
    }
}

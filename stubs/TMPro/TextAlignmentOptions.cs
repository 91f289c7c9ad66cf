// Stand-in for TextMesh Pro's TextAlignmentOptions: a text's alignment, a horizontal and a vertical option added together.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Center = HorizontalAlignmentOptions.Center | VerticalAlignmentOptions.Middle
    }
}

// Stand-in for TextMesh Pro's TextOverflowModes: what a text does when it does not fit its rectangle.
namespace TMPro
{
    public enum TextOverflowModes
    {
        Overflow = 0,
        Truncate = 3
    }
}

namespace Sydenor.UI
{
    /// <summary>
    /// The kind of typeface a text is drawn in; Fonts.GetFont picks the font for it.
    /// </summary>
    public enum FontTypeFace
    {
        Proportional,
        Monospaced
    }
}

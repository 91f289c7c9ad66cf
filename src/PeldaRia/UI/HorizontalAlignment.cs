namespace PeldaRia.UI
{
    /// <summary>
    /// Where the content of a view sits across its width.
    /// </summary>
    public enum HorizontalAlignment
    {
        Left,
        Center
    }
}

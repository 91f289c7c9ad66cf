namespace PeldaRia.UI
{
    /// <summary>
    /// Which side of a button's label its icon sits on.
    /// </summary>
    public enum IconPosition
    {
        Left,
        Right
    }
}

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// The height and text size of a button made by ButtonFactory.
    /// </summary>
    public enum ButtonSize
    {
        Small,
        Plain,
        Large
    }
}

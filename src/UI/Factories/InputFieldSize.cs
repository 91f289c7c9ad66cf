namespace Sydenor.UI.Factories
{
    /// <summary>
    /// The height and text size of an input field made by InputFieldFactory.
    /// </summary>
    public enum InputFieldSize
    {
        Small,
        Plain
    }
}

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// The corners of a button made by ButtonFactory: slightly rounded (Plain) or fully rounded ends
    /// (Round).
    /// </summary>
    public enum ButtonStyle
    {
        Plain,
        Round
    }
}

namespace Sydenor.UI.Training.Drafting
{
    /// <summary>
    /// How the drafting indicator shows the power saved behind other riders.
    /// </summary>
    public enum DraftingDisplayUnit
    {
        Watt,
        Percent
    }
}

namespace Sydenor.UI.Training
{
    /// <summary>
    /// Apple TV reuses the desktop training screen, whose controller navigation serves the remote.
    /// </summary>
    public class TrainingScreenAppleTv : TrainingScreenDesktop
    {
    }
}

namespace Sydenor.Backend.Device.Autoscan.Model
{
    /// <summary>
    /// Where the user started the autoscan from; sent with the autoscan analytics event.
    /// </summary>
    public enum AutoscanStartFromType
    {
        Onboarding,
        ConnectSensor,
        StartTraining,
        Tutorial,
        AutoscanFromRoute,
        AutoscanFromTutorialTraining
    }
}

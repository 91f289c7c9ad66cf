namespace Sydenor.Backend.Device.Autoscan.Model
{
    /// <summary>
    /// Where the user started the autoscan from; sent with the autoscan analytics event. A
    /// route's start is StartTraining, the tutorial ride's start Tutorial.
    /// </summary>
    public enum AutoscanStartFromType
    {
        Onboarding,
        ConnectSensor,
        StartTraining,
        Tutorial,
        AutoscanFromRoute = StartTraining,
        AutoscanFromTutorialTraining = Tutorial
    }
}

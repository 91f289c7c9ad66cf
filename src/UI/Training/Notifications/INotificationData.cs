namespace Sydenor.UI.Training.Notifications
{
    /// <summary>
    /// Content of one training notification; ShowTime is in seconds, below one second the
    /// default time applies.
    /// </summary>
    public interface INotificationData
    {
        float ShowTime { get; set; }
    }
}

/*
 * Holds a finished segment's result: times as preformatted strings, flags for beating the personal
 * or overall best, the user's gender for the label, and a limited flag.
 */
using Sydenor.Backend.User;

namespace Sydenor.UI.Training.Notifications.LiveSegment
{
    public class LiveSegmentFinishedNotificationData : INotificationData
    {
        public float ShowTime { get; set; }
        public string Name { get; set; }
        public string Time { get; set; }
        public string TimePr { get; set; }
        public string TimeBest { get; set; }
        public bool OvercomePr { get; set; }
        public bool OvercomeBest { get; set; }
        public UserGender Gender { get; set; }
        public bool Limited { get; set; }
    }
}

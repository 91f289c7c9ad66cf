/*
 * Carries a segment's name, length and ascent texts, shown for eight seconds unless ShowTime is
 * changed.
 */
namespace Sydenor.UI.Training.Notifications.LiveSegment
{
    public class LiveSegmentIntroductionNotificationData : INotificationData
    {
        public float ShowTime { get; set; } = 8;
        public string Name { get; set; }
        public string Length { get; set; }
        public string Ascent { get; set; }
    }
}

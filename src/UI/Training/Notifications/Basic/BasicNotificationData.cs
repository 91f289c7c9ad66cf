/*
 * Carries the display time, title, body text, icon URL and optional title color used by the basic
 * notification view.
 */
using UnityEngine;

namespace Sydenor.UI.Training.Notifications.Basic
{
    public class BasicNotificationData : INotificationData
    {
        public float ShowTime { get; set; }
        public string Text { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public Color? TitleColor { get; set; }
    }
}

using UnityEngine;

namespace Sydenor.UI.Training.Notifications
{
    /// <summary>
    /// Position and size of the notification content at one step of its show/hide animation.
    /// </summary>
    public class NotificationPhase
    {
        public Vector2 Position { get; }

        public Vector2 Size { get; }

        public NotificationPhase(Vector2 position, Vector2 size)
        {
            Position = position;
            Size = size;
        }
    }
}

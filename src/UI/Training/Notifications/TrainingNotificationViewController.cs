/*
 * Queues notification data and shows it one item at a time on the TrainingNotificationView on the
 * same object, driven from Update each frame. A single countdown serves both as the display time
 * of the current notification and as the pause before the next one. When the countdown runs out, a
 * visible notification is hidden; otherwise the next queued item is shown. AddNotification can
 * drop data whose type is already queued or showing.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Training.Notifications
{
    public class TrainingNotificationViewController : ViewController
    {
        public const float DefaultShowTime = 5.0f;
        
        private const float WaitTime = 2.0f;

        private readonly Queue<INotificationData> queue = new Queue<INotificationData>();

        private float timeRemaining = 0;

        private TrainingNotificationView view;
        private INotificationData currentShowingNotification = null;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<TrainingNotificationView>();
        }

        public void Update()
        {
            // Idles while the queue is empty and nothing is visible or a hide is already running;
            // the countdown is frozen meanwhile.
            if (queue.Count <= 0 && 
                (view == null || 
                    (!view.IsNotificationShown || 
                     view.HidingStarted)))
            {
                return;
            }

            if (timeRemaining > 0f)
            {
                timeRemaining -= Time.deltaTime;
                return;
            }

            if (view.IsNotificationShown)
            {
                view.HideNotification();
                currentShowingNotification = null;
                // The pause applies only when something is queued; e.g. with one item waiting, it
                // shows about 2 seconds after the 1-second hide begins.
                timeRemaining = queue.Count > 0 ? WaitTime : 0;
                return;
            }

            currentShowingNotification = queue.Dequeue();
            view.ShowNotification(currentShowingNotification);
            // A ShowTime below 1 second, including 0 and negative values, is replaced by the
            // 5-second default; e.g. 0.5 shows for 5 seconds and 8 shows for 8.
            if (currentShowingNotification.ShowTime == 0f ||
                currentShowingNotification.ShowTime < 1f)
            {
                timeRemaining = DefaultShowTime;
                return;
            }
            timeRemaining = currentShowingNotification.ShowTime;
        }

        public void AddNotification(INotificationData data, bool allowDuplicates = true)
        {
            // Data is dropped when there is no host view or the data is null.
            if (view == null || data == null)
            {
                return;
            }
            
            // With allowDuplicates false, data is dropped if a notification of exactly the same
            // runtime type is showing or queued; contents are not compared.
            if (allowDuplicates || !ContainsDuplicates(data))
            {
                queue.Enqueue(data);
            }
        }

        private bool ContainsDuplicates(INotificationData data)
        {
            var notificationType = data.GetType();
            // currentShowingNotification is cleared as soon as hiding starts, so a notification
            // that is being hidden does not count.
            if (currentShowingNotification != null && currentShowingNotification.GetType().Equals(notificationType))
            {
                return true;
            }

            if (queue.Any(d => d.GetType().Equals(notificationType)))
            {
                return true;
            }

            return false;
        }
    }
}

/*
 * Hosts one notification content view at a time and animates it in and out. ShowNotification
 * creates the content view that matches the data type and sizes this rect from the content's
 * preferred size. It then grows the content from a zero-size point near the center to a
 * full-height square and then to full size. HideNotification runs the same phases in reverse and
 * destroys the content at the end. Awake attaches a TrainingNotificationViewController, which
 * reads HidingStarted and IsNotificationShown to decide when to show the next notification or hide
 * the current one.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Notifications
{
    public class TrainingNotificationView : UIRect
    {
        public const float AnimationPhaseDuration = 0.5f;
        
        private const string DefaultImageUrl = "Images/Workouts/Icons/sydenor-placeholder";

        public NotificationContentViewBase ContentView { get; private set; }
        public bool HidingStarted { get; private set; } = false;
        public bool IsNotificationShown { get => ContentView != null && ContentView.Active; }

        public System.Action NotificationShowed { get; set; }
        public TrainingNotificationViewController Controller { get; set; }

        /// <summary>
        /// The phases are recomputed from the current Size on each use; e.g. for a 300x80 rect,
        /// Phase0 sits at (142.5, 32.5) with zero size and Phase1 is an 80x80 square at (110, 0).
        /// </summary>
        private NotificationPhase Phase0 => new NotificationPhase(Size / 2 - Vector2.one * 7.5f, Vector2.zero);
        private NotificationPhase Phase1 => new NotificationPhase(new Vector2((Width - Height) / 2, 0), Vector2.one * Height);
        private NotificationPhase Phase2 => new NotificationPhase(Vector2.zero, Size);

        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<TrainingNotificationViewController>();
        }
        
        public void ShowNotification(INotificationData data)
        {
            // The order matters: the content must exist and hold its data before it can be
            // measured, and this rect needs its final size before the phases are computed.
            CreateNotificationView(data);
            SetPreferredSize();
            ShowAnimation();
        }

        public void HideNotification()
        {
            HideAnimation();
        }

        private void CreateNotificationView(INotificationData data)
        {
            // An unmatched data type leaves ContentView null, so the sizing and animation steps
            // that follow do nothing.
            switch (data)
            {
                case Basic.BasicNotificationData _:
                    ContentView = Create<Basic.BasicNotificationContentView>(transform, "ContentView");
                    break;
                case LiveSegment.LiveSegmentFinishedNotificationData _:
                    ContentView = Create<LiveSegment.LiveSegmentFinishedNotificationView>(transform, "ContentView");
                    break;
                case LiveSegment.LiveSegmentIntroductionNotificationData _:
                    ContentView = Create<LiveSegment.LiveSegmentIntroductionNotificationView>(transform, "ContentView");
                    break;
                default:
                    ContentView = null;
                    break;
            }

            if (ContentView == null)
            {
                log.Warn("Creation of notification with unknown notification data!");
                return;
            }

            // The content starts inactive, so IsNotificationShown stays false until ShowAnimation
            // activates it.
            ContentView.Active = false;
            ContentView.Set(data);
        }

        private void DestroyNotificationView()
        {
            if (ContentView == null)
            {
                return;
            }
            
            Object.Destroy(ContentView.gameObject);
            ContentView = null;
        }

        private void SetPreferredSize()
        {
            if (ContentView == null)
            {
                return;
            }
            
            ContentView.SetPreferredSizes();
            var parentPreferredSize = ContentView.GetParentPreferredSize();

            Width = parentPreferredSize.x;
            Height = parentPreferredSize.y;

            LayoutChildren();
        }

        private void ShowAnimation()
        {
            // Returns early while the content is already active, so a repeated call does not
            // restart the animation.
            if (ContentView == null || IsNotificationShown)
            {
                return;
            }

            // Moving this view to the end of its parent's children draws it above its siblings.
            SetAsLastSibling();
            NotificationShowed?.Invoke();
            ContentView.Active = true;
            ContentView.Size = Phase0.Size;
            ContentView.Position = Phase0.Position;
            AnimationPhase(Phase1, AnimationPhaseDuration, () =>
            {
                AnimationPhase(Phase2, AnimationPhaseDuration);
            });
        }

        private void HideAnimation()
        {
            // HidingStarted blocks repeated hides while the two reverse phases run and is cleared
            // only when the content is destroyed.
            if (ContentView == null || !IsNotificationShown || HidingStarted)
            {
                return;
            }

            HidingStarted = true;
            
            AnimationPhase(Phase1, AnimationPhaseDuration , () =>
            {
                AnimationPhase(Phase0, AnimationPhaseDuration, () =>
                {
                    ContentView.Active = false;
                    HidingStarted = false;
                    DestroyNotificationView();
                });
            });
        }


        /// <summary>
        /// Size and position animate over the same duration, and next is chained to the end of the
        /// position animation, which sequences the phases; without content nothing runs, including
        /// next.
        /// </summary>
        public void AnimationPhase(NotificationPhase phase, float duration, System.Action next = null)
        {
            if (ContentView == null)
            {
                return;
            }
            ContentView.SetSizeAnimated(phase.Size, duration);
            ContentView.SetPositionAnimated(phase.Position, duration, next);
        }
    }
}

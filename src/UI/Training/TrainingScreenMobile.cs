/*
 * Builds the mobile training screen on TrainingScreenBase: it supplies mobile variants of the
 * shared sub-views, makes the control buttons round, hides panels depending on UI scale, and fits
 * the notification view into the space beside the current values view. Initialization schedules a
 * second layout pass for the following frame.
 */
using Sydenor.Backend.Event;
using Sydenor.UI.Training.MultiLap;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Statistics;
using Sydenor.UI.Training.Tutorial;
using PeldaRia.UI;
using System.Collections;
using UnityEngine;
using Button = UnityEngine.UI.Button;
using Sydenor.UI.Training.Magnet;

namespace Sydenor.UI.Training
{
    public class TrainingScreenMobile : TrainingScreenBase
    {
        protected override NearbyRidersViewBase CreateNearbyRidersView()
        {
            return UIRect.Create<NearbyRidersViewMobile>(transform);
        }

        protected override StatisticsViewBase CreateStatisticsView()
        {
            return UIRect.Create<StatisticsViewMobile>(transform);
        }

        protected override RidersViewBase CreateRidersView()
        {
            return UIRect.Create<RidersViewMobile>(transform);
        }
        
        protected override MagnetViewBase CreateMagnetView()
        {
            return UIRect.Create<SimpleMagnetView>(transform);
        }

        protected override TutorialViewBase CreateTutorialView()
        {
            return UIRect.Create<TutorialViewMobile>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();
            // In a Unity coroutine, yield return null resumes on the next frame, so LayoutChildren
            // runs once more one frame after initialization.
            StartCoroutine(LayoutInNextFrame());
        }

        private IEnumerator LayoutInNextFrame()
        {
            yield return null;
            LayoutChildren();
        }

        protected override void UpdateViewsVisibility()
        {
            // With statistics hidden, the charts follow their flags, but the nearby riders list is
            // also hidden from UI scale 1.4 up. For example, at 1.4 it is hidden even when its
            // flag is set.
            if (!Controller.StatisticsController.StatisticsDisplayed)
            {
                Controller.AltitudeChartController.SetVisibility(true);
                Controller.DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);
                Controller.NearbyRidersController.SetVisibility(ShowNearbyRidersList && Controller.UIScale < 1.4f);
            }
            else
            {
                Controller.AltitudeChartController.SetVisibility(false);
                Controller.DetailAltitudeChartController.SetVisibility(false);
                Controller.NearbyRidersController.SetVisibility(false);
                // The comparison is strict: scale 1.2 keeps the small statistics size and 1.21
                // switches to the large one.
                Controller.StatisticsController.SetSize(Controller.UIScale > 1.2f);
            }
            base.UpdateViewsVisibility();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Done on every layout so dialogs keep drawing above the buttons laid out afterwards.
            dialogsView.SetAsLastSibling();
            
            // Each button is 66 by 66 with a corner radius of half its width, which makes it a
            // circle.
            menuButton.Size = new Vector2(66, 66);
            menuButton.SetCornerRadius(menuButton.Width / 2);
            menuButton.Image.Size = new Vector2(30, 30);

            pauseButton.Size = new Vector2(66, 66);
            pauseButton.SetCornerRadius(pauseButton.Width / 2);
            pauseButton.Image.Size = new Vector2(24, 27);

            videoModeRearButton.Size = new Vector2(66, 66);
            videoModeRearButton.SetCornerRadius(videoModeRearButton.Width / 2);
            // Video-mode icons are scaled to 0.27 of their native size. Menu and pause icons get
            // fixed sizes instead.
            videoModeRearButton.Image.Size = videoModeRearButton.Image.NativeSize * 0.27f;
            
            videoModeFrontButton.Size = new Vector2(66, 66);
            videoModeFrontButton.SetCornerRadius(videoModeFrontButton.Width / 2);
            videoModeFrontButton.Image.Size = videoModeFrontButton.Image.NativeSize * 0.27f;
            
            videoModePanoButton.Size = new Vector2(66, 66);
            videoModePanoButton.SetCornerRadius(videoModePanoButton.Width / 2);
            videoModePanoButton.Image.Size = videoModePanoButton.Image.NativeSize * 0.27f;

            // On mobile, the video-mode buttons are placed relative to the pause button.
            LayoutVideoModeButtons(pauseButton);
        }

        protected override void LayoutNotificationView()
        {
            // Nothing to lay out until the notification has content.
            if (notificationView.ContentView == null)
            {
                return;
            }

            // The available width is symmetric about the screen center and keeps 10 units clear of
            // the current values view. For example, with Width 1000 and currentValuesView.Right
            // 200, the result is 2 * (500 - 200 - 10) = 580.
            var widthAvailable = 2 * ((Width / 2) - currentValuesView.Right - 10);
            
            // The width is capped at 640, so the example above gives 580.
            notificationView.ContentView.MaxWidth = Mathf.Min(widthAvailable, 640);
            notificationView.CenterX = Width / 2;
            // The view is centered horizontally and placed 17 units below the training time view.
            notificationView.Top = TrainingTimeView.Bottom + 17;
        }
    }
}

/*
 * Builds the screen-filling panel shown while an automatic device connection is in progress: a
 * loading indicator, a status label and a button to choose a device manually instead. Initialize
 * creates the children once and sends a display analytics event, and LayoutChildren places them
 * from the current Width and Height. The owner supplies SelectManuallyButtonAction, which the
 * button's click listener reads at click time.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.Workout.Common.LoadingIndicator;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Device
{
    public class DeviceAutomaticConnectionConnectingView : UIView
    {
        private const float VerticalSpace = 32.0f;

        private UILabel label;
        private LoadingIndicatorView loadingIndicatorView;

        public UIButton SelectManuallyButton;

        public System.Action SelectManuallyButtonAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            this.GetAnalytics().GetElementDisplayEvent(nameof(DeviceAutomaticConnectionConnectingView)).SendAsync();

            loadingIndicatorView = Create<LoadingIndicatorView>(transform);
            loadingIndicatorView.Size = new UnityEngine.Vector2(252f, 252f);

            label = LabelFactory.Create(transform, I18n.Other.Get("deviceAutoConnectAutoConnectingLabel"), 28);
            label.name = nameof(label);
            label.Font = Fonts.WorkSansBold;
            label.TrimSize();

            SelectManuallyButton = ButtonFactory.CreateOnBoardingSecondary(transform, I18n.Other.Get("deviceAutoConnectButtonSkipSelectManually"), $"{nameof(SelectManuallyButton)}");
            // The listener looks up the action property when the click happens, not when it is
            // registered, so the action may be assigned or replaced after Initialize; while it is
            // null a click does nothing.
            SelectManuallyButton.OnClick.AddListener(() =>
            {
                SelectManuallyButtonAction?.Invoke();
            });
            SelectManuallyButton.GetAnalytics().Init("Autoconnecting_SkipAndSelectManually", $"{nameof(DeviceAutomaticConnectionConnectingView)}_SkipAndSelectManuallyButton");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The indicator is centred horizontally and raised 32 above the middle, and the
            // label's top is set 32 above the indicator's bottom edge: with Height 1080 the centre
            // is at 508, the 252-unit box spans 382 to 634, and the label starts at 602.
            loadingIndicatorView.Center = new UnityEngine.Vector2(Width * 0.5f, Height * 0.5f - VerticalSpace);

            label.Top = loadingIndicatorView.Bottom - VerticalSpace;
            label.CenterX = loadingIndicatorView.CenterX;

            // The button is pinned 72 in from the left edge and 72 up from the bottom, whatever
            // the positions of the other children.
            SelectManuallyButton.Left = 72f;
            SelectManuallyButton.Bottom = Height - 72f;
        }
    }
}

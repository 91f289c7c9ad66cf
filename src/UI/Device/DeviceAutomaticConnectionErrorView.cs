/*
 * Builds the panel shown when automatic connection ends without a device: an error illustration, a
 * message and a button that switches to manual device selection. Initialize creates the children
 * and sends a display analytics event, and LayoutChildren stacks them in one centred column.
 * Clicking the button calls SelectManuallyButtonAction as it stands at click time, or does nothing
 * while it is unset.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Device
{
    public class DeviceAutomaticConnectionErrorView : UIView
    {
        private const float VerticalSpace = 32.0f;

        private UIImage image;
        private UILabel label;

        public UIButton SelectManuallyButton;

        public System.Action SelectManuallyButtonAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            this.GetAnalytics().GetElementDisplayEvent(nameof(DeviceAutomaticConnectionErrorView)).SendAsync();

            image = Create<UIImage>(transform, nameof(image));
            image.Size = new UnityEngine.Vector2(200f, 200f);
            // Resources.Load returns null when no sprite exists at this path, which leaves the
            // image empty.
            image.Sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>("Images/Workouts/ilu-empty-state-error");
            image.PreserveAspect = true;

            label = LabelFactory.Create(transform, I18n.Other.Get("deviceAutoConnectErrorMessage"), 28);
            label.name = nameof(label);
            label.Font = Fonts.WorkSansBold;
            label.TrimSize();

            SelectManuallyButton = ButtonFactory.CreateOnBoardingSecondary(transform, I18n.Other.Get("deviceAutoConnectButtonSelectManually"), $"{nameof(SelectManuallyButton)}");
            SelectManuallyButton.OnClick.AddListener(() =>
            {
                SelectManuallyButtonAction?.Invoke();
            });
            SelectManuallyButton.GetAnalytics().Init("AutoconnectUnsuccessful_SelectManually", $"{nameof(DeviceAutomaticConnectionErrorView)}_{nameof(SelectManuallyButton)}");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The image's bottom edge sits on the vertical middle, and the label and the button
            // follow it downward 32 apart. With Height 1000, the image spans 300 to 500 and the
            // label's top is at 532.
            image.CenterX = Width * 0.5f;
            image.Bottom = Height * 0.5f;

            label.Top = image.Bottom + VerticalSpace;
            label.CenterX = image.CenterX;

            SelectManuallyButton.Top = label.Bottom + VerticalSpace;
            SelectManuallyButton.CenterX = label.CenterX;
        }
    }
}

/*
 * Sets up tvOS device scanning with the desktop selected-device view and, instead of support
 * buttons, a single white text line built from a localised help prompt followed by a web address.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Device.PlatformSpecific {
    
    public class ScanDevicesScreenTvOS : ScanDevicesScreenBase {

        #region UI Elements

        private UILabel supportLabel;

        #endregion
        
        public override SelectedDeviceViewBase CreateSelectedDeviceView() {
            return UIRect.Create<SelectedDeviceViewDesktop>(transform, null);
        }

        protected override void Initialize() {
            base.Initialize();

            supportLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            supportLabel.name = "supportLabel";
            supportLabel.Text = I18n.Settings.Get("needHelpGoTo ") + " https://help.example/get-started";
            supportLabel.Color = Colors.White;
            // Sized to its text once here; LayoutChildren then only positions it, 54 from the left
            // and level with the continue button.
            supportLabel.TrimSize();
        }

        #region Layout

        protected override void LayoutChildren() {
            base.LayoutChildren();

            supportLabel.Left = 54f;
            supportLabel.CenterY = continueButton.CenterY;
        }

        #endregion
    }
}

/*
 * Shows the Lorvavo device overlay: a full-width title bar whose close button closes the screen,
 * and a SelectedDeviceViewLorvavo fixed at 640 by 323 and centred in the screen. The controller is
 * added in Awake because Initialize reads its sport profile and hands its debug navigation to the
 * device view's controller.
 */
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;

namespace Sydenor.UI.Device.Lorvavo {
    
    public class LorvaVoDeviceScreen : OverlayScreen {
        
        private LorvaVoDeviceScreenController Controller { get; set; }
        
        protected DevicesTitleView TitleView;
        protected SelectedDeviceViewBase SelectedDeviceView;

        protected override void Awake() {
            base.Awake();
            
            Controller = AddComponent<LorvaVoDeviceScreenController>();
        }

        protected override void Initialize() {
            base.Initialize();

            CloseOnEscape = true;
            
            TitleView = UIRect.Create<DevicesTitleView>(transform, "TitleView");
            TitleView.CloseButtonAction = Close;

            SelectedDeviceView = UIRect.Create<SelectedDeviceViewLorvavo>(transform);
            SelectedDeviceView.name = "SelectedDeviceView";
            // A cycling sport profile selects the controllable cycling source; every other
            // profile, running included, selects running speed.
            SelectedDeviceView.Controller.SetSourceType(Controller.SelectedSportProfile == SportProfile.Cycling ? DeviceSourceType.CyclingControllable : DeviceSourceType.RunningSpeed);
            SelectedDeviceView.Controller.ShowDebugScreenAction = Controller.NavigateToDebugScreen;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            TitleView.Width = Width;

            SelectedDeviceView.Size = new UnityEngine.Vector2(640, 323);
            SelectedDeviceView.CenterX = Width * 0.5f;
            SelectedDeviceView.CenterY = Height * 0.5f;
        }
    }
}

using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Selected-device card for small screens: the hardware info is not shown in the card but in a
    /// dialog that the info button opens (ShowInfoAction).
    /// </summary>
    public class SelectedDeviceViewMobile : SelectedDeviceViewBase
    {
        private UIButton infoButton;

        public Action<HWInfoView> ShowInfoAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            InfoView.Hidden = true;

            infoButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("deviceInfoButton"));
            infoButton.name = nameof(infoButton);
            infoButton.OnClick.AddListener(() => ShowInfoAction?.Invoke(InfoView));
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            infoButton.Left = SideMargin;
            infoButton.Bottom = DisconnectButton.Top - 16;
        }
    }
}

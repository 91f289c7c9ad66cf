/*
 * An overlay that shows a waiting indicator while an automatic device scan runs. The
 * AutoscanScreenController added in Awake drives it by calling SetProgress every frame.
 * CloseAction lets that controller cancel the scan when the user leaves through the title close
 * button or escape. Keyboard and gamepad navigation loops between the close button and the
 * indicator's cancel button.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class AutoscanScreen : OverlayScreen {
        private const int TitleHeight = 99;

        private DevicesTitleView titleView;
        private Sydenor.UI.Common.UIWaitingIndicatorView connectingIndicator;
        private UIRect        background;
        private AutoscanScreenController   Controller { get; set; }
        private UINavigation navigation;
        
        public Action CloseAction { get; set; }

        protected override void Awake() {
            base.Awake();
            // The controller is added as a sibling component and finds this screen with
            // GetComponent in its own Start.
            Controller                 = gameObject.AddComponent<AutoscanScreenController>();
        }

        protected override void Initialize() {
            base.Initialize();
            CloseOnEscape = true;

            background           = UIRect.Create<UIRect>(transform);

            titleView = UIRect.Create<DevicesTitleView>(transform, nameof(titleView));
            titleView.SetTitle(I18n.Settings.Get("devicesScanScreenTitle"));
            // Closing from the title button first runs CloseAction, so the scan can be cancelled,
            // and then closes the overlay.
            titleView.CloseButtonAction = () => {
                CloseAction?.Invoke();
                Close();
            };
            titleView.Height = TitleHeight;
            connectingIndicator = UIRect.Create<Sydenor.UI.Common.UIWaitingIndicatorView>(transform);
            connectingIndicator.SetLabel(I18n.Settings.Get("deviceAutoScanSearchingDevicesLabel"), 0f);
            InitializeNavigation();
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            background.Size  = Size;
            titleView.Width   = Width;

            // The indicator is retargeted and shown on every layout pass. OnEscape is passed as
            // its cancel callback, so cancelling runs the same path as pressing escape.
            connectingIndicator.SetTarget(background);
            connectingIndicator.Show(OnEscape);
        }

        public override void OnEscape() {
            base.OnEscape();
            // Escape also runs CloseAction, so the scan is cancelled just as with the close
            // button.
            CloseAction?.Invoke();
        }

        public void SetProgress(AutoscanProgress progress) {
            // None and Scan share the searching label, and every case passes 0 as the second
            // argument. Any value other than the four listed throws.
            switch (progress) {
                case AutoscanProgress.None:
                case AutoscanProgress.Scan:
                    connectingIndicator.SetLabel(I18n.Settings.Get("deviceAutoScanSearchingDevicesLabel"), 0f);
                    break;
                case AutoscanProgress.ConnectPower:
                    connectingIndicator.SetLabel(I18n.Settings.Get("deviceAutoScanConnectingPowerLabel"), 0f);
                    break;
                case AutoscanProgress.ConnectOther:
                    connectingIndicator.SetLabel(I18n.Settings.Get("deviceAutoScanConnectingOtherLabel"), 0f);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        private void InitializeNavigation() {
          navigation = gameObject.AddComponent<UINavigation>();
          // When the navigation component is disabled, no nodes are added and the topology is not
          // updated.
          if (!navigation.enabled) return;

          var backNode     = navigation.Add(titleView.CloseButton.ButtonComponent);
          var repeatingNode = navigation.Add(connectingIndicator.cancelButton.ButtonComponent);
          // Focus starts on the cancel button. Up and Down on either node move to the other one,
          // forming a two-item loop.
          navigation.Default = repeatingNode;

          backNode.Up(repeatingNode)
                  .Down(repeatingNode);

          repeatingNode.Up(backNode)     
                       .Down(backNode);

          navigation.UpdateTopology();
        }

    }
}

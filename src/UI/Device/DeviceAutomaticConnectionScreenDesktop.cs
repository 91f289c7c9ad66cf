/*
 * Adds directional focus navigation to the desktop connection screen. Once at Start and after
 * every state change, UpdateNavigation clears the navigation graph and rebuilds it for the visible
 * panel. The graph holds the close button and that panel's buttons, linked by direction, with one
 * of them as the default focus. The Show overrides call the base method first, because the
 * builders read the Hidden flags that the base sets.
 */
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Device
{
    public class DeviceAutomaticConnectionScreenDesktop : DeviceAutomaticConnectionScreenBase
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            navigation = AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        public override void ShowConnectingView()
        {
            base.ShowConnectingView();

            UpdateNavigation();
        }

        public override void ShowConnectedView(string deviceName)
        {
            base.ShowConnectedView(deviceName);

            UpdateNavigation();
        }

        public override void ShowErrorView()
        {
            base.ShowErrorView();

            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // A disabled navigation component is left untouched, including any nodes it already
            // holds.
            if (navigation.enabled == false)
            {
                return;
            }

            navigation.Clear();

            // The || stops at the first builder that adds nodes, so only one panel's buttons are
            // registered. When every panel is hidden, the graph stays empty and UpdateTopology is
            // skipped.
            if (UpdateNavigationConnectingView() || UpdateNavigationConnectedView() || UpdateNavigationErrorView())
            {
                navigation.UpdateTopology();
            }
        }

        private bool UpdateNavigationConnectingView()
        {
            if (ConnectingView.Hidden)
            {
                return false;
            }

            var closeButtonNode = navigation.Add(CloseButton.ButtonComponent);
            var selectManuallyButtonNode = navigation.Add(ConnectingView.SelectManuallyButton.ButtonComponent);

            // With two buttons, left or down from close and right or up from select manually move
            // between them, so focus can cross on either axis.
            closeButtonNode.Left(selectManuallyButtonNode).Down(selectManuallyButtonNode);
            selectManuallyButtonNode.Right(closeButtonNode).Up(closeButtonNode);

            // Focus starts on select manually, the only action this panel offers besides closing.
            navigation.Default = selectManuallyButtonNode;

            return true;
        }

        private bool UpdateNavigationConnectedView()
        {
            if (ConnectedView.Hidden)
            {
                return false;
            }

            var closeButtonNode = navigation.Add(CloseButton.ButtonComponent);
            var connectedContinueButtonNode = navigation.Add(ConnectedView.ConnectedContinueButton.ButtonComponent);
            var selectManuallyButton = navigation.Add(ConnectedView.SelectManuallyButton.ButtonComponent);

            // Continue sits below close, select manually sits left of continue, and both lead up
            // to close; there is no direct link from close to select manually.
            closeButtonNode.Down(connectedContinueButtonNode);
            connectedContinueButtonNode.Left(selectManuallyButton).Up(closeButtonNode);
            selectManuallyButton.Right(connectedContinueButtonNode).Up(closeButtonNode);

            // Focus starts on the continue button.
            navigation.Default = connectedContinueButtonNode;

            return true;
        }

        private bool UpdateNavigationErrorView()
        {
            if (ErrorView.Hidden)
            {
                return false;
            }

            var closeButtonNode = navigation.Add(CloseButton.ButtonComponent);
            var selectManuallyButtonNode = navigation.Add(ErrorView.SelectManuallyButton.ButtonComponent);

            closeButtonNode.Left(selectManuallyButtonNode).Down(selectManuallyButtonNode);
            selectManuallyButtonNode.Right(closeButtonNode).Up(closeButtonNode);

            // This is the same two-button graph as the connecting panel, with focus starting on
            // select manually.
            navigation.Default = selectManuallyButtonNode;

            return true;
        }
    }
}

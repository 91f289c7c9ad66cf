/*
 * Builds the directional focus graph for the desktop main screen. The graph is rebuilt on Start,
 * whenever full screen mode changes, and whenever the top bar calls back through
 * UpdateNavigationAction. In full screen mode, only the close button is linked, under the logo.
 * Otherwise the back button, the full screen button and a vertical chain of every group button are
 * linked. The graph is cleared first on each rebuild.
 */
namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class AvatarSetupMainScreenDesktop : AvatarSetupMainScreenBase
    {
        private Sydenor.UI.Common.Navigation.UINavigation navigation;
        private const float DefaultZ = -2000f;

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();
            navigation = AddComponent<Sydenor.UI.Common.Navigation.UINavigation>();
            // The navigation overlay is placed at z -2000.
            navigation.PositionZ = DefaultZ;
            topBar.UpdateNavigationAction = UpdateNavigation;
        }

        public override void SetFullScreenAvatarView(bool fullScreen)
        {
            base.SetFullScreenAvatarView(fullScreen);
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // A disabled navigation component is left as it is.
            if (!navigation.enabled)
            {
                return;
            }
            // Clearing first keeps nodes of controls that are now hidden out of the new graph.
            navigation.Clear();
            (Sydenor.UI.Common.Navigation.Node tab, Sydenor.UI.Common.Navigation.Node search, Sydenor.UI.Common.Navigation.Node backButton, Sydenor.UI.Common.Navigation.Node logoButton, bool closeScreenDetected) tuple = topBar.UpdateNavigation(navigation);
            // If the top bar reports a close screen, the method returns before linking this
            // screen's controls or calling UpdateTopology.
            if (tuple.closeScreenDetected)
            {
                return;
            }
            if (isFullScreenAvatarView)
            {
                Sydenor.UI.Common.Navigation.Node node = navigation.Add(closeFullScreenButton.ButtonComponent);
                navigation.Default = node;
                if ((bool)tuple.logoButton)
                {
                    tuple.logoButton.Down(node);
                    node.Up(tuple.logoButton);
                }
            }
            else
            {
                Sydenor.UI.Common.Navigation.Node node2 = navigation.Add(backButton.ButtonComponent);
                Sydenor.UI.Common.Navigation.Node node3 = navigation.Add(avatarView.FullScreenButton.ButtonComponent);
                System.Collections.Generic.List<Sydenor.UI.Common.Navigation.Node> list = new System.Collections.Generic.List<Sydenor.UI.Common.Navigation.Node>();
                foreach (AvatarSetupMainScreenButtonGroupView buttonGroup in buttonGroups)
                {
                    foreach (AvatarSetupMainScreenButton button in buttonGroup.Buttons)
                    {
                        list.Add(navigation.Add(button.ButtonComponent));
                    }
                }
                node2.Right(node3).Down(node3);
                // Needs at least one group button, because list[0] is read directly.
                node3.Right(list[0]).Left(node2).Up(node2);
                // With three buttons: 0 goes down to 1; 1 goes up to 0 and down to 2; 2 goes up to
                // 1 and has no down target. Left from any of them goes to the full screen button.
                for (int i = 0; i < list.Count; i++)
                {
                    Sydenor.UI.Common.Navigation.Node down = ((i + 1 < list.Count) ? list[i + 1] : null);
                    Sydenor.UI.Common.Navigation.Node up = ((i - 1 >= 0) ? list[i - 1] : null);
                    list[i].Down(down).Up(up).Left(node3);
                }
                if ((bool)tuple.logoButton)
                {
                    tuple.logoButton.Down(node2);
                    node2.Up(tuple.logoButton);
                }
                // Focus starts on the back button.
                navigation.Default = node2;
            }
            navigation.UpdateTopology();
        }
    }
}

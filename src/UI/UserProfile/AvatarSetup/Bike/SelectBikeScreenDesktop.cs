/*
 * Builds keyboard/controller navigation for the desktop bike selection screen. UpdateNavigation
 * clears the graph and rebuilds it whenever the list's visible items change, when the top bar
 * asks, on Start, and when the avatar view enters or leaves full screen. The top bar adds its
 * nodes first, and this screen's buttons are linked below them.
 */
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.UserProfile.AvatarSetup.Bike
{
    public class SelectBikeScreenDesktop : SelectBikeScreenBase
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            navigation = AddComponent<UINavigation>();

            ListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            topBar.UpdateNavigationAction = UpdateNavigation;
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        public override void SetFullScreenAvatarView(bool fullScreen)
        {
            base.SetFullScreenAvatarView(fullScreen);

            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            navigation.Clear();

            // When hasCalendar is true, the method returns after the top bar's nodes are added:
            // none of this screen's buttons are added and UpdateTopology is not called.
            var (leftNode, rightNode, defaultNode, previousNode, hasCalendar) = topBar.UpdateNavigation(navigation);
            if (hasCalendar)
            {
                return;
            }

            // In full screen only the close-full-screen button is navigable and it is focused by
            // default; when the top bar returns a previousNode, it links down to that button and
            // back up.
            if (isFullScreenAvatarView)
            {
                var closeFullscreen = navigation.Add(closeFullScreenButton.ButtonComponent);
                navigation.Default = closeFullscreen;

                if (previousNode)
                {
                    previousNode.Down(closeFullscreen);
                    closeFullscreen.Up(previousNode);
                }
            }
            else
            {
                var back = navigation.Add(backButton.ButtonComponent);
                var fullScreen = navigation.Add(avatarView.FullScreenButton.ButtonComponent);
                // Right or down from back reaches the full-screen button, and left or up returns
                // to back. Right from the full-screen button enters the list at its first node,
                // and the full-screen button is passed to CreateListNavigation.
                var (list, firstListNode, _) = NavigationNodesFactory.GetListNodes(navigation, ListView);
                
                back.Right(fullScreen).Down(fullScreen);
                fullScreen.Right(firstListNode).Left(back).Up(back);
                NavigationNodesFactory.CreateListNavigation(list, fullScreen);
                
                navigation.Default = back;

                if (previousNode)
                {
                    previousNode.Down(back);
                    back.Up(previousNode);
                }
            }

            navigation.UpdateTopology();
        }
    }
}

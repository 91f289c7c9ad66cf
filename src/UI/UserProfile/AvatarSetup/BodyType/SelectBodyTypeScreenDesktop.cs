/*
 * Adds focus navigation between buttons to the desktop body-type screen. The node graph is cleared
 * and rebuilt each time the screen can change: at Start, when the top bar asks, when the list's
 * visible rows change, and when the full-screen avatar view toggles. In full-screen mode the graph
 * is the top bar plus the close button. Otherwise it joins the back button, the full-screen
 * button, the color slider and the visible list cells.
 */
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup.BodyType {
    public class SelectBodyTypeScreenDesktop : SelectBodyTypeScreenBase {

        UINavigation navigation;

        protected override UIColorSlider CreateColorSlider () {
            return UIRect.Create<UIColorSliderAppleTv> (transform);
        }

        protected override void Initialize() {
            base.Initialize();

            // The navigation component is created before its two triggers are hooked, because
            // either can call UpdateNavigation, which uses it.
            navigation = AddComponent<UINavigation>();
            topBar.UpdateNavigationAction = UpdateNavigation;
            ListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
        }

        protected override void Start() {
            base.Start();

            UpdateNavigation();
        }

        public override void SetFullScreenAvatarView( bool fullScreen ) {
            base.SetFullScreenAvatarView( fullScreen );

            UpdateNavigation();
        }

        private void UpdateNavigation() {
            navigation.Clear();

            // The top bar adds its own nodes first. If it reports exit, its graph stays as it is,
            // and this method adds nothing and does not call UpdateTopology.
            var (_, backNode, closeFullScreenAvatarViewNode, topBarNode, shoudExit) = topBar.UpdateNavigation( navigation );
            if ( shoudExit ) {
                return;
            }

            if ( isFullScreenAvatarView ) {

                Node closeFullScreenNode = navigation.Add( closeFullScreenButton.ButtonComponent );
                // In full-screen mode the close button is the only node this screen adds, and it
                // takes initial focus.
                navigation.Default = closeFullScreenNode;

                if ( topBarNode ) {
                    topBarNode.Down( closeFullScreenNode );
                    closeFullScreenNode.Up( topBarNode );
                }

            } else {

                Node backButtonNode = navigation.Add( backButton.ButtonComponent );
                Node openFullScreenButtonNode = navigation.Add( avatarView.FullScreenButton.ButtonComponent );

                // This builds one node per visible cell. firstNode is where moving right from the
                // full-screen button lands.
                var (_cellNodes, firstNode, lastNode) = NavigationNodesFactory.GetListNodes( navigation, ListView );
                var cellNodes = _cellNodes;

                var colorSliderNode = ( colorSlider as UIColorSliderAppleTv ).SetupNavigation( navigation );

                // Right from back reaches the full-screen button, and down reaches the slider.
                // Left from the full-screen button reaches the slider, and right reaches the list.
                // Up from both the slider and the full-screen button returns to back.
                backButtonNode.Right( openFullScreenButtonNode ).Down( colorSliderNode );
                openFullScreenButtonNode.Right( firstNode ).Left( colorSliderNode ).Up( backButtonNode );
                colorSliderNode.Up( backButtonNode ).Right( openFullScreenButtonNode );

                // The cells are linked to each other, with the full-screen button node given as
                // the list's outside neighbour.
                NavigationNodesFactory.CreateListNavigation( cellNodes, openFullScreenButtonNode );

                navigation.Default = backButtonNode;

                if ( topBarNode ) {
                    topBarNode.Down( backButtonNode );
                    backButtonNode.Up( topBarNode );
                }
            }

            // This runs after all links are set, on both branches.
            navigation.UpdateTopology();
        }
    }
}

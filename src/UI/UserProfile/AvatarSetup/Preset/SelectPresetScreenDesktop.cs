/*
 * Gives the desktop jersey preset screen a focus-navigation graph. The graph is rebuilt whenever
 * the visible state changes: at Start, on a top-bar request, when the visible list rows change,
 * when the full-screen avatar view toggles, and when the loading indicator or error view appears
 * or goes. UpdateNavigation picks one state in priority order: loading indicator, then error view,
 * then full-screen view, then the normal layout. It builds only that state's nodes, then calls
 * UpdateTopology, unless the top bar reports exit.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;

namespace Sydenor.UI.UserProfile.AvatarSetup.Preset {
    public class SelectPresetScreenDesktop : SelectPresetScreenBase {

        UINavigation navigation;

        protected override UIColorSlider CreateColorSlider () {
            return UIRect.Create<UIColorSliderAppleTv> (transform);
        }

        protected override void Initialize () {
            base.Initialize ();
            // Created before the two triggers are hooked, because either one can call
            // UpdateNavigation.
            navigation = AddComponent<UINavigation> ();
            ListView.OnVisibleItemsChanged.AddListener (UpdateNavigation);
            topBar.UpdateNavigationAction = UpdateNavigation;
        }

        protected override void Start() {
            base.Start();

            UpdateNavigation();
        }

        public override void SetFullScreenAvatarView( bool fullScreen ) {
            base.SetFullScreenAvatarView( fullScreen );

            UpdateNavigation();
        }

        public override void ShowLoadingIndicator(string message = null, System.Action cancelAction = null) {
            // The preset load shows and hides this indicator, so the graph switches to and from
            // its cancel button.
            base.ShowLoadingIndicator(message, cancelAction);

            UpdateNavigation();
        }

        public override void HideLoadingIndicator() {
            base.HideLoadingIndicator();

            UpdateNavigation();
        }

        protected override void ShowErrorView() {
            // The error view brings its own button, so the graph is rebuilt around it.
            base.ShowErrorView();

            UpdateNavigation();
        }

        protected override void HideErrorView() {
            base.HideErrorView();

            UpdateNavigation();
        }

        private void UpdateNavigation() {

            navigation.Clear();

            // While loading, the cancel button is the only node, and the earlier focus is
            // deselected first.
            if ( loadingIndicatorView != null ) {

                navigation.Deselect();

                Node cancelNode = navigation.Add( loadingIndicatorView.GetCancelButton().ButtonComponent );
                navigation.Default = cancelNode;

                navigation.UpdateTopology();
                return;
            }

            // The error state links the back button and the error button both ways. Focus starts
            // on the error button.
            if ( errorView != null ) {

                Node backNode = navigation.Add( backButton.ButtonComponent );
                Node errorButtonNode = navigation.Add( errorView.GetButton().ButtonComponent );

                backNode.Down( errorButtonNode ).Right( errorButtonNode );
                errorButtonNode.Up( backNode ).Left( backNode );

                navigation.Default = errorButtonNode;

                navigation.UpdateTopology();
                return;
            }

            // The top bar is set up only in the full-screen and normal states. The loading and
            // error states return before this point.
            var (_, _, _, topBarNode, shouldExit) = topBar.UpdateNavigation( navigation );
            if ( shouldExit ) {

                return;
            }

            // In full-screen mode the close button is the only node this screen adds, and it takes
            // initial focus.
            if ( isFullScreenAvatarView ) {

                Node closeFullScreenAvatarViewNode = navigation.Add( closeFullScreenButton.ButtonComponent );

                navigation.Default = closeFullScreenAvatarViewNode;

                if ( topBarNode ) {

                    topBarNode.Down( closeFullScreenAvatarViewNode );
                    closeFullScreenAvatarViewNode.Up( topBarNode );
                }

                navigation.UpdateTopology();
                return;
            }

            Node backButtonNode = navigation.Add( backButton.ButtonComponent );
            Node openFullScreenButtonNode = navigation.Add( avatarView.FullScreenButton.ButtonComponent );

            // This builds one node per visible cell. firstNode is where moving right from the
            // full-screen button lands.
            var (_cellNodes, firstNode, lastNode) = NavigationNodesFactory.GetListNodes( navigation, ListView );
            var cellNodes = _cellNodes;

            var colorSliderNode = ( colorSlider as UIColorSliderAppleTv ).SetupNavigation( navigation );

            // Right from back reaches the full-screen button, and down reaches the slider. Left
            // from the full-screen button reaches the slider, and right reaches the list. Up from
            // both returns to back.
            backButtonNode.Right( openFullScreenButtonNode ).Down( colorSliderNode );
            openFullScreenButtonNode.Right( firstNode ).Left( colorSliderNode ).Up( backButtonNode );
            colorSliderNode.Up( backButtonNode ).Right( openFullScreenButtonNode );

            // The cells are linked to each other, with the full-screen button node given as the
            // list's outside neighbour. Focus starts on back.
            NavigationNodesFactory.CreateListNavigation( cellNodes, openFullScreenButtonNode );
            navigation.Default = backButtonNode;

            if ( topBarNode ) {

                topBarNode.Down( backButtonNode );
                backButtonNode.Up( topBarNode );
            }

            navigation.UpdateTopology();
        }
    }
}

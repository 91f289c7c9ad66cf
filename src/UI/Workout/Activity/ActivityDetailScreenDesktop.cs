/*
 * Desktop version of the summary screen that rebuilds its focus navigation graph whenever that
 * graph may change: at Start, when the top bar asks, and after a dialog is shown or hidden. While
 * a dialog field is set, focus is confined to that dialog. Otherwise the top bar's nodes are
 * linked to the save, discard and chart nodes.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.Activity
{
    public class ActivityDetailScreenDesktop : ActivityDetailScreenBase
    {
        private UINavigation navigation;

        public override UIScrollView GetMainScrollView()
        {
            return contentScrollView;
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            navigation = this.AddComponent<UINavigation>();

            // Lets the top bar trigger a rebuild when its own contents change.
            topBar.UpdateNavigationAction = UpdateNavigation;
        }
        
        protected override void Start()
        {
            base.Start();
            
            UpdateNavigation();
        }

        public override void ShowDiscardWorkoutDialog()
        {
            base.ShowDiscardWorkoutDialog();
            
            UpdateNavigation();
        }

        protected override void HideDiscardWorkoutDialog()
        {
            base.HideDiscardWorkoutDialog();

            UpdateNavigation();
        }

        public override void ShowUpdateFtpDialog(int newValue)
        {
            base.ShowUpdateFtpDialog(newValue);
            
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            navigation.Clear();

            // The discard dialog is checked first, so it takes navigation if both dialog fields
            // are set.
            if (discardWorkoutDialog != null)
            {
                navigation.Deselect();
                navigation.Default = NavigationNodesFactory.CreateDialogNavigation(navigation, discardWorkoutDialog);
            }
            else if (updateFtpDialog != null)
            {
                navigation.Deselect();
                navigation.Default = NavigationNodesFactory.CreateDialogNavigation(navigation, updateFtpDialog);
            }
            else
            {
                // Of the top bar's result, only the power bar node and the back-button flag are
                // used.
                var (_, _, _, powerBarNode, backButtonHidden) = topBar.UpdateNavigation(navigation);
                // When the top bar reports its back button hidden, no page nodes are added, but
                // the topology is still updated.
                if (backButtonHidden)
                {
                    navigation.UpdateTopology();
                    return;
                }

                // Save gets no node when it is hidden, and the ?? fallbacks then send up, down and
                // default focus to discard. Example: on a guest screen the power bar links down to
                // discard, discard links down to the chart, and the chart links back up to
                // discard.
                var saveNode = saveButton.Hidden ? null : navigation.Add(saveButton.ButtonComponent);
                var discardNode = navigation.Add(discardButton.ButtonComponent);
                var chartNode = navigation.Add(workoutEffortChart.SelectableComponent);

                if (powerBarNode)
                {
                    powerBarNode.Down(saveNode ?? discardNode);
                    saveNode?.Up(powerBarNode);
                    discardNode.Up(powerBarNode);
                }

                saveNode?.Left(discardNode).Down(chartNode);
                discardNode.Right(saveNode).Down(chartNode);
                
                chartNode.Up(saveNode ?? discardNode);

                navigation.Default = saveNode ?? discardNode;
            }
            
          navigation.UpdateTopology();
        }
    }
}

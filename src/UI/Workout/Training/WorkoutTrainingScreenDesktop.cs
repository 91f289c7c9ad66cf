using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.Training
{
    /// <summary>
    /// Desktop layout of the workout in-ride screen; adds controller navigation across the end,
    /// pause and menu buttons, or across the buttons of an open dialog.
    /// </summary>
    public class WorkoutTrainingScreenDesktop : WorkoutTrainingScreenBase
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            navigation = this.AddComponent<UINavigation>();
            // Opening or closing a dialog changes which buttons can be reached.
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        /// <summary>
        /// Rebuilds the navigation graph: an open dialog takes all focus, otherwise the top row
        /// links end, pause and menu from left to right.
        /// </summary>
        private void UpdateNavigation()
        {
            navigation.Clear();

            var dialog = dialogsView.GetDialog();
            if (dialog != null)
            {
                navigation.Deselect();
                navigation.Default = NavigationNodesFactory.CreateDialogNavigation(navigation, dialog);
            }
            else
            {
                var endNode = navigation.Add(endButton.ButtonComponent);
                var pauseNode = navigation.Add(pauseButton.ButtonComponent);
                var menuNode = navigation.Add(menuButton.ButtonComponent);

                endNode.Right(pauseNode);
                pauseNode.Left(endNode).Right(menuNode);
                menuNode.Left(pauseNode);

                navigation.Default = pauseNode;
            }

            navigation.UpdateTopology();
        }
    }
}

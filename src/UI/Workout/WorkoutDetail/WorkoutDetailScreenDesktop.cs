/*
 * Desktop layout of the workout detail screen, adding a directional navigation graph
 * (UINavigation) over its controls. The graph is rebuilt by UpdateNavigation after each change to
 * what is on screen: the loading indicator, the not-enough-space dialog, the limited-access dialog
 * closing, efforts, similar workouts, or a request from the top bar. Each rebuild clears the graph
 * and picks one mode: only the cancel button while loading, only the dialog while it is open,
 * otherwise the top bar plus the page controls wired by their on-screen positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Dialog.Marketing;
using PeldaRia.UI;
using UnityEngine;
using AiUnity.Common.Extensions;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Workout;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class WorkoutDetailScreenDesktop : WorkoutDetailScreenBase
    {
        private UINavigation navigation;

        /// <summary>
        /// Returns the main scroll view.
        /// </summary>
        public override UIScrollView GetMainScrollView()
        {
            return contentScrollView;
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            navigation = AddComponent<UINavigation>();
            // Lets the top bar request a full rebuild when its own controls change.
            topBar.UpdateNavigationAction = UpdateNavigation;
        }
        
        protected override void Start()
        {
            base.Start();
            
            // First build, after base Start has run.
            UpdateNavigation();
        }

        public override void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            base.ShowLoadingIndicator(message, cancelAction);
            
            UpdateNavigation();
        }

        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();
            
            UpdateNavigation();
        }

        public override void SetWorkoutEfforts(List<WorkoutEffortData> efforts)
        {
            base.SetWorkoutEfforts(efforts);
            UpdateNavigation();
        }

        public override void SetSimilarWorkouts(List<WorkoutData> workouts)
        {
            base.SetSimilarWorkouts(workouts);
            UpdateNavigation();
        }
        
        public override void ShowNotEnoughSpaceDialog()
        {
            base.ShowNotEnoughSpaceDialog();
            
            UpdateNavigation();
        }

        protected override void HideNotEnoughSpaceDialog()
        {
            base.HideNotEnoughSpaceDialog();
            
            UpdateNavigation();
        }
        
        public override void ShowLimitedAccessDialog(LimitedAccessType limitedAccessType)
        {
            base.ShowLimitedAccessDialog(limitedAccessType);
            
            // The dialog receives the screen's navigation object instead of a rebuild; the graph
            // is rebuilt once the dialog closes.
            if (LimitedAccessDialog != null)
                LimitedAccessDialog.SetNavigation(navigation);
        }

        protected override void LimitedAccessDialogOnClosed(MarketingDialogBase newsDialog)
        {
            base.LimitedAccessDialogOnClosed(newsDialog);
            UpdateNavigation();
        }
        
        private void UpdateNavigation()
        {
            // Clearing first drops nodes of controls that may be gone, so every branch below
            // starts from an empty graph.
            navigation.Clear();

            if (loadingIndicatorView != null)
            {
                // While loading, only the cancel button is reachable and it becomes the default.
                navigation.Deselect();
                var cancelButton = loadingIndicatorView.GetCancelButton().ButtonComponent;
                var node = navigation.Add(cancelButton);
                navigation.Default = node;
                navigation.UpdateTopology();
                return;
            }

            if (notEnoughSpaceDialog != null)
            {
                navigation.Deselect();
                navigation.Default = NavigationNodesFactory.CreateDialogNavigation(navigation, notEnoughSpaceDialog);
                navigation.UpdateTopology();
                return;
            }

            // The top bar adds its own nodes first and returns those the page needs to link to.
            var (topBackButton, topSelectFtpButton, selectFtpDropdownButton, topSelectMinButton,
                skipUpdateTopologySoon) = topBar.UpdateNavigation(navigation);
            
            // topology is updated later by the top bar
            if (skipUpdateTopologySoon)
                return;

            var backButtonNode = navigation.Add(backButton.ButtonComponent);
            // A hidden FTP input gets no node. Its neighbours fall back through ?? to the
            // change-route or back button, and the ?. chain skips its own links.
            var targetFtpInputFieldNode = targetFtpInputField.Hidden
                ? null
                : navigation.Add(targetFtpInputField.InputFieldComponent);
            var changeRouteButtonNode = navigation.Add(changeRouteButton.ButtonComponent);
            var startWorkoutButtonNode = navigation.Add(startWorkoutButton.ButtonComponent);
            var downloadButtonNode = navigation.Add(routeInfoView.DownloadButton.ButtonComponent);
            var workoutProfileViewNode = navigation.Add(workoutProfileView.SelectableComponent);

            var workoutEffortsNodes = effortViews
                .Select(v => navigation.Add(v.SelectableComponent))
                .ToList();

            var similarWorkoutsNodes = similarWorkoutsCards
                .Select(v => navigation.Add(v.ButtonComponent))
                .ToList();

            // top
            backButtonNode
                .Right(targetFtpInputFieldNode ?? changeRouteButtonNode)
                .Down(targetFtpInputFieldNode ?? changeRouteButtonNode);

            targetFtpInputFieldNode
                ?.Up(backButtonNode)
                ?.Right(changeRouteButtonNode)
                ?.Down(changeRouteButtonNode);

            changeRouteButtonNode
                .Right(startWorkoutButtonNode)
                .Left(targetFtpInputFieldNode ?? backButtonNode)
                .Up(targetFtpInputFieldNode ?? backButtonNode)
                .Down(downloadButtonNode);

            startWorkoutButtonNode
                .Left(changeRouteButtonNode)
                .Up(targetFtpInputFieldNode ?? backButtonNode)
                .Down(downloadButtonNode);

            downloadButtonNode
                .Down(workoutProfileViewNode)
                .Up(changeRouteButtonNode);

            // Leads down to the first effort, to the first similar workout when there are no
            // efforts, or nowhere when both lists are empty.
            workoutProfileViewNode
                .Up(downloadButtonNode)
                .Down(workoutEffortsNodes.FirstOrDefault() ?? similarWorkoutsNodes.FirstOrDefault());

            // when inset dropdown is visible, connect it with page nodes
            // it is the only standard inset with opened detail which needs some
            // navigation connection to page node
            if (topSelectMinButton)
            {
                topSelectMinButton.Down(backButtonNode);
                backButtonNode.Up(topSelectMinButton);
            }
            
            // connect workout efforts with rest of the page nodes
            NavigationNodesFactory.CreateListNavigation(
                workoutEffortsNodes, 
                null, 
                null, 
                similarWorkoutsNodes.FirstOrDefault(), 
                workoutProfileViewNode);

            if (!similarWorkoutsNodes.IsNullOrEmpty())
            {
                // Similar workouts form a grid, and rowCount rounds up: 7 cards in 3 columns give
                // 2 + 1 = 3 rows.
                var columnCount = GetSimilarWorkoutsColumnCount();
                var rowCount = similarWorkoutsCards.Count / columnCount + (similarWorkoutsCards.Count % columnCount > 0 ? 1 : 0);

                for (var i = 0; i < similarWorkoutsNodes.Count; i++)
                {
                    var row = i / columnCount;
                    var column = i % columnCount;

                    var left = column > 0 ? similarWorkoutsNodes[i - 1] : null;
                    // Right stops at the row end or the last card. The top row goes up to the last
                    // effort, or to the profile view when there are none.
                    var right = column < columnCount - 1 && i + 1 < similarWorkoutsNodes.Count ? similarWorkoutsNodes[i + 1] : null;
                    var up = row > 0 ? similarWorkoutsNodes[i - columnCount] : workoutEffortsNodes.LastOrDefault() ?? workoutProfileViewNode;
                    // Down goes to the card below, or to the last card when that slot is empty.
                    // With 7 cards in 3 columns, card 4 has no card 7 below it, so it goes to card
                    // 6. The last row has no down link.
                    var down = row < rowCount - 1
                        ? (i + columnCount < similarWorkoutsNodes.Count ? similarWorkoutsNodes[i + columnCount] : similarWorkoutsNodes.LastOrDefault())
                        : null;

                    similarWorkoutsNodes[i]
                        .Left(left)
                        .Right(right)
                        .Up(up)
                        .Down(down);
                }
            }

            // The back button gets default focus whenever the full page graph is built.
            navigation.Default = backButtonNode;
            navigation.UpdateTopology();
        }

        protected override MarketingDialogBase CreateMarketingDialog()
        {
            // Desktop variant of the marketing dialog the base screen asks for.
            return UIRect.Create<MarketingDialogDesktop>();
        }
    }
}

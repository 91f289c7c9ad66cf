/*
 * Builds the spectator screen on top of the route training screen, drops the points and level-up
 * views, and adds the altitude chart, a hidden find-rider panel and a hidden followed-rider card.
 * It can also add a hidden split results panel when asked. Every user action goes to
 * SpectatorScreenController: a clicked row follows that rider, and ranks and the riders list come
 * from it. Opening the splits asks the controller to fill them. The riders panel and the splits
 * panel share one spot below the menu button, so each toggle closes the other and flags a new
 * layout. Escape closes whichever panel is open before it opens the menu.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Career;
using Sydenor.UI.Spectator.SplitsResults;
using Sydenor.UI.Training;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Workout.Career;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
    /// <summary>
    /// The spectator's screen: the route training screen's video, map and menu button, the
    /// altitude chart with every rider's pin, the riders list and a race's split results to pick
    /// whom or where to watch, and a card naming the rider followed.
    /// </summary>
    public class SpectatorScreenDesktop : BaseRouteTrainingScreen
    {
        /// <summary>
        /// Gap in pixels kept from the screen edges and below the menu button; the riders panel
        /// loses it on both sides of its width.
        /// </summary>
        private const float Inset = 10f;
        /// <summary>
        /// Seconds the followed-rider card stays up after the last ShowFollowedRider call.
        /// </summary>
        private const float FollowedRiderInfoDuration = 5f;

        private SpectatorFollowedRiderInfoView followedRiderInfoView;

        public TrainingAltitudeChartView AltitudeChart { get; private set; }

        public RidersViewBase FindRiderView { get; private set; }

        /// <summary>
        /// Null unless the spectator watches a race.
        /// </summary>
        public SplitsResultsView SplitsResultsView { get; private set; }

        /// <summary>
        /// The cast gives null if the base controller is of another type; CreateController here
        /// always adds a SpectatorScreenController.
        /// </summary>
        public new SpectatorScreenController Controller => controller as SpectatorScreenController;

        protected override BaseTrainingScreenController CreateController()
        {
            return AddComponent<SpectatorScreenController>();
        }

        // A spectator earns no points and levels.
        protected override BaseTrainingSydenorPointsView CreateSydenorPointsView()
        {
            return null;
        }

        protected override LevelUpRenderedTextureModelAnimatorView CreateLevelUpView()
        {
            return null;
        }

        protected override void Initialize()
        {
            base.Initialize();

            AltitudeChart = UIRect.Create<TrainingAltitudeChartView>(transform);
            // Hands the chart's controller to the screen controller so it can drive the chart; the
            // cast yields null if the chart uses another controller type.
            Controller.AltitudeChartController = AltitudeChart.Controller as TrainingAltitudeChartController;

            FindRiderView = UIRect.Create<RidersViewDesktop>(transform);
            FindRiderView.Active = false;
            // Every keystroke in the search field rebuilds the list, which ReloadRidersList does
            // only while the panel is open.
            FindRiderView.SearchInputField.OnValueChanged.AddListener(_ => ReloadRidersList());
            // Clicking a row passes that rider's id straight to the controller's FollowRider.
            FindRiderView.RidersListView.RiderClickedAction = Controller.FollowRider;
            FindRiderView.RidersListView.GetRiderRankFunc = Controller.GetRiderRank;

            followedRiderInfoView = UIRect.Create<SpectatorFollowedRiderInfoView>(transform, nameof(followedRiderInfoView));
            followedRiderInfoView.Active = false;

            // Later siblings are drawn on top, so the dialogs are moved back to the end to stay
            // above the panels just created.
            dialogsView.SetAsLastSibling();
        }

        /// <summary>
        /// Creates the splits panel only on demand and hidden; until then SplitsResultsView is
        /// null, which ToggleFindRider, OnEscape and LayoutChildren check for.
        /// </summary>
        public void CreateSplitsResultsView()
        {
            SplitsResultsView = UIRect.Create<SplitsResultsView>(transform, nameof(SplitsResultsView));
            SplitsResultsView.SpectatorScreenController = Controller;
            SplitsResultsView.Active = false;
            // Keeps the dialogs above the panel just added.
            dialogsView.SetAsLastSibling();
        }

        /// <summary>
        /// The riders list and the split results take the same place: opening one closes the other.
        /// </summary>
        public void ToggleFindRider()
        {
            FindRiderView.Active = !FindRiderView.Active;
            if (SplitsResultsView != null)
            {
                SplitsResultsView.Active = false;
            }

            // Fills the list with fresh data right after opening; if the panel was just closed,
            // this does nothing.
            ReloadRidersList();
            NeedsLayoutChildren = true;
        }

        public void ToggleSplits()
        {
            SplitsResultsView.Active = !SplitsResultsView.Active;
            FindRiderView.Active = false;
            // Results are fetched only when the panel opens, not when it closes.
            if (SplitsResultsView.Active)
            {
                Controller.ShowSplitsResults();
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Only while the list is open.
        /// </summary>
        public void ReloadRidersList(List<RiderWrapper> riders = null)
        {
            if (FindRiderView.Active)
            {
                // With no list passed in, the full list comes from the controller.
                FindRiderView.ReloadRidersList(riders ?? Controller.GetRidersList());
            }
        }

        public void ShowFollowedRider(IRouteRider rider, bool externalRace)
        {
            followedRiderInfoView.SetRider(rider, externalRace);
            followedRiderInfoView.Active = true;
            // Cancels any pending hide so a rider shown while the card is up gets the full five
            // seconds rather than being hidden early by the earlier call.
            CancelInvoke(nameof(HideFollowedRider));
            Invoke(nameof(HideFollowedRider), FollowedRiderInfoDuration);
        }

        public void ShowNoRiderDialog(bool show)
        {
            // Compares the wanted state with the shown one, so repeated calls neither stack
            // dialogs nor try to hide one that is not up.
            var displayed = dialogsView.IsDialogDisplayed<SpectatorNoRiderDialog>();
            if (show && !displayed)
            {
                var dialog = dialogsView.ShowDialog<SpectatorNoRiderDialog>();
                // The dialog's main button closes the spectator screen through the controller.
                dialog.MainButtonClickAction = Controller.Close;
            }
            else if (!show && displayed)
            {
                dialogsView.HideDialog<SpectatorNoRiderDialog>();
            }
        }

        public override void OnEscape()
        {
            // Escape does nothing while another screen is above this one or any dialog is showing.
            if (!IsOnTop || dialogsView.IsAnyDialogDisplayed)
            {
                return;
            }

            if (FindRiderView.Active)
            {
                ToggleFindRider();
            }
            else if (SplitsResultsView != null && SplitsResultsView.Active)
            {
                ToggleSplits();
            }
            else
            {
                Controller.ShowMenu();
            }
        }

        protected override void Update()
        {
            base.Update();

            // The ranks change as the riders move.
            if (FindRiderView.Active)
            {
                FindRiderView.UpdateVisibleRiders();
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            AltitudeChart.Width = Width;
            AltitudeChart.Layout(0, 1, 0, 1, 0, 0, 0, 0);

            followedRiderInfoView.Layout(0.5f, 0, 0.5f, 0, 0, Inset, 0, 0);

            // Spans the width between the two insets; the panel reports its own height.
            FindRiderView.Size = new Vector2(Width - 2 * Inset, FindRiderView.GetViewHeight());
            FindRiderView.Layout(0, 0, 0, 0, Inset, menuButton.Bottom + Inset, 0, 0);

            if (SplitsResultsView != null)
            {
                // Width is at most 800 pixels and shrinks to fit between the insets on narrow
                // screens. Height fills the space between the menu button and the altitude chart,
                // less an inset above and below, and never goes negative. Example: Width 1920,
                // chart top 900 and menu bottom 80 give 800 by 800; Width 600 gives a width of
                // 580.
                SplitsResultsView.Size = new Vector2(Mathf.Min(800, Width - 2 * Inset), Mathf.Max(0, AltitudeChart.Top - menuButton.Bottom - 2 * Inset));
                SplitsResultsView.Layout(0.5f, 0, 0.5f, 0, 0, menuButton.Bottom + Inset, 0, 0);
            }

            LayoutVideoModeButtons(menuButton);
        }

        /// <summary>
        /// Run by Invoke, which finds it by name, so it must keep taking no parameters.
        /// </summary>
        private void HideFollowedRider()
        {
            followedRiderInfoView.Active = false;
        }
    }
}

/*
 * Builds and drives the on-screen interface of a route training session. Initialize creates the
 * statistics, altitude, drafting, magnet, nearby-rider, rider-search and countdown views, and
 * hands each view's controller to the TrainingScreenController. That controller then calls back
 * into the public Show, Hide, Update and Set methods as the ride moves through warm-up, countdown,
 * riding, laps, live segments, cool-down and ride-next. Subclasses supply the concrete statistics,
 * nearby-riders, riders-list, magnet and tutorial views through the abstract factory methods. Each
 * frame, Update copies user settings, derives pause and dialog flags from what dialogsView
 * reports, and throttles rider-list refreshes. LayoutChildren stacks the top-centre widgets under
 * the training time view and keeps the notification view below the lowest of them.
 */
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Training;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Career;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Training.Dialog.Results;
using Sydenor.UI.Training.Drafting;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.MultiLap;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.Training.Statistics;
using Sydenor.UI.Training.Tutorial;
using Sydenor.UI.Workout.Career;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils = Sydenor.Utils;

namespace Sydenor.UI.Training
{
    /// <summary>
    /// Screen class for a route training session. Layout is requested by setting
    /// NeedsLayoutChildren, and most view creation and destruction below ends by setting that flag.
    /// </summary>
    public abstract class TrainingScreenBase : BaseRouteTrainingScreen
    {
        /// <summary>
        /// Fetched from the IoC container in Initialize. It stays null until then, so the ride-next
        /// analytics calls depend on Initialize having run.
        /// </summary>
        protected IAnalyticEventManager analyticEventManager;

        private const string PauseButtonIconPath = "Images/Icons/icon-pause";
        private const string StopButtonIconPath = "Images/Icons/icon-stop";
        private const string CloseButtonIconPath = "Images/Icons/close";
        /// <summary>
        /// The "go" text animates its scale ratio from 0 toward this value over
        /// StartCountDownTextEffectDuration seconds. The label therefore shrinks from scale 1
        /// toward 0.9 before it is hidden.
        /// </summary>
        private const float StartCountDownTextEffectSizeChange = -0.1f;
        private const float StartCountDownTextEffectDuration = 1f;
        /// <summary>
        /// Multiplier applied to the fractional part of the remaining countdown time. It makes each
        /// digit start at up to 1.5x scale and shrink to 1x as the second runs out.
        /// </summary>
        private const float CountDownTextEffectSizeChange = 0.5f;

        /// <summary>
        /// Minimum number of seconds, as measured by Clock, between two refreshes of the rider
        /// search list.
        /// </summary>
        private const double UpdateFindRiderListInterval = 0.5;

        /// <summary>
        /// Gap between the training time view's bottom edge and the first widget stacked under it.
        /// </summary>
        protected const float TopCenterWidgetsTopInset = 17f;
        /// <summary>
        /// General spacing used for screen-edge insets and for gaps between stacked widgets.
        /// ShowLap also passes it as the lap view's hide delay in seconds.
        /// </summary>
        private const float TopCenterWidgetsMiddleInset = 10f;

        /// <summary>
        /// Clock time of the last rider-list refresh. UpdateFindRider compares it against
        /// UpdateFindRiderListInterval.
        /// </summary>
        private TimeSpan findRiderLastUpdateTimestamp = TimeSpan.Zero;

        private SplitResultsView splitResultsView;
        protected CurrentValuesViewBase currentValuesView;
        protected UIButton pauseButton;
        /// <summary>
        /// Set by ShowWarmUpDialog and cleared by HideWarmUpDialog. SetWarmUpData does nothing
        /// while it is null.
        /// </summary>
        private WarmUpDialog warmUpDialog;
        private CoolDownDialog coolDownDialog;
        /// <summary>
        /// Created lazily by UpdateEventStartCountdownDialog, or eagerly by ShowWarmUpDialog in
        /// event mode. Both paths write to the same field, so either one makes the other reuse the
        /// dialog.
        /// </summary>
        private EventStartCountdownDialog eventStartCountdownDialog;
        private UILabel countDownLabel;
        private LapCreatedView lapCreatedView;

        public DraftingIndicatorView DraftingIndicatorView { get; private set; }

        public TrainingAltitudeChartView AltitudeChart { get; private set; }

        public DetailAltitudeChartView DetailAltitudeChart { get; private set; }

        public NearbyRidersViewBase NearbyRidersView { get; private set; }

        public MagnetViewBase MagnetView { get; private set; }

        public TrainingTimeView TrainingTimeView { get; private set; }

        public TutorialViewBase TutorialView { get; private set; }

        public LiveSegmentProgressView LiveSegmentProgressView { get; private set; }

        private bool showDetailAltitudeChart = false;

        /// <summary>
        /// Update assigns this from UserSettings every frame. The setter requests a relayout only
        /// when the value actually changes.
        /// </summary>
        protected bool ShowDetailAltitudeChart
        {
            get { return showDetailAltitudeChart; }
            set
            {
                if (showDetailAltitudeChart == value)
                {
                    return;
                }

                showDetailAltitudeChart = value;
                NeedsLayoutChildren = true;
            }
        }

        private bool showNearbyRidersList = false;

        /// <summary>
        /// Same pattern as ShowDetailAltitudeChart: written every frame from UserSettings, and a
        /// relayout is flagged only on change.
        /// </summary>
        protected bool ShowNearbyRidersList
        {
            get { return showNearbyRidersList; }
            set
            {
                if (showNearbyRidersList == value)
                {
                    return;
                }

                showNearbyRidersList = value;
                NeedsLayoutChildren = true;
            }
        }

        public StatisticsViewBase StatisticsView { get; private set; }

        public RidersViewBase FindRiderView { get; private set; }

        /// <summary>
        /// Cast of the base controller. CreateController adds a TrainingScreenController, so the
        /// cast succeeds for controllers made here, and every Controller call below relies on that.
        /// </summary>
        public TrainingScreenController Controller => controller as TrainingScreenController;

        protected abstract NearbyRidersViewBase CreateNearbyRidersView();

        protected abstract StatisticsViewBase CreateStatisticsView();

        protected abstract RidersViewBase CreateRidersView();

        protected abstract MagnetViewBase CreateMagnetView();

        protected abstract TutorialViewBase CreateTutorialView();

        /// <summary>
        /// Recomputed in every Update from whether the end-training confirmation dialog is
        /// displayed.
        /// </summary>
        public bool EndRideConfirmationDialogDisplayed { get; private set; }

        /// <summary>
        /// Recomputed in every Update. It is also true while the end-race confirmation dialog is
        /// shown, not only the paused dialog.
        /// </summary>
        public bool TrainingPausedDialogDisplayed { get; private set; }

        public override float ScreenScale => UserSettings.UIScale;

        /// <summary>
        /// Order matters here. Each view's controller is handed to Controller right after the view
        /// is made, so the controller can drive it. The SetAsFirstSibling calls leave MagnetView
        /// first, then DraftingIndicatorView, then StatisticsView, so later calls end up drawn
        /// behind earlier ones.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // Must be assigned before any ride-next analytics event is built.
            analyticEventManager = IoC.Get<IAnalyticEventManager>();

            StatisticsView = CreateStatisticsView();
            Controller.StatisticsController = StatisticsView.Controller;
            StatisticsView.Active = false;
            StatisticsView.SetAsFirstSibling();

            pauseButton = ButtonFactory.CreateBlack(transform, null);
            pauseButton.name = "pauseButton";
            pauseButton.OnClick.AddListener(PauseButtonClicked);

            DetailAltitudeChart = UIRect.Create<DetailAltitudeChartView>(transform);
            Controller.DetailAltitudeChartController = DetailAltitudeChart.Controller as DetailAltitudeChartController;

            TrainingTimeView = UIRect.Create<TrainingTimeView>(transform);

            DraftingIndicatorView = UIRect.Create<DraftingIndicatorView>(transform, "DraftingIndicatorView");
            // When the drafting indicator appears or disappears, the stacked widgets below it must
            // move, so visibility changes only flag a relayout.
            DraftingIndicatorView.VisibilityChangedAction = () => NeedsLayoutChildren = true;
            DraftingIndicatorView.Hide(false);
            DraftingIndicatorView.SetAsFirstSibling();

            MagnetView = CreateMagnetView();
            MagnetView.Active = false;
            MagnetView.SetAsFirstSibling();

            NearbyRidersView = CreateNearbyRidersView();
            Controller.NearbyRidersController = NearbyRidersView.Controller;
            // The nearby-riders list gets its rank lookup from the screen controller, the same
            // function the rider search list uses.
            Controller.NearbyRidersController.GetOnlineRaceRiderRankFunc = Controller.GetRiderRank;

            AltitudeChart = UIRect.Create<TrainingAltitudeChartView>(transform);
            Controller.AltitudeChartController = AltitudeChart.Controller as TrainingAltitudeChartController;

            FindRiderView = CreateRidersView();
            // Typing in the search field forwards every changed value to Controller.SearchRiders.
            // Clicking a rider in the list skips to that rider.
            FindRiderView.SearchInputField.OnValueChanged.AddListener(Controller.SearchRiders);
            FindRiderView.Active = false;
            FindRiderView.RidersListView.RiderClickedAction = Controller.SkipToRider;
            FindRiderView.RidersListView.GetRiderRankFunc = Controller.GetRiderRank;

            // Dialogs are moved to the end of the sibling order so they draw above the views
            // created so far. countDownLabel is created after this call, so it ends up after the
            // dialogs.
            dialogsView.SetAsLastSibling();

            countDownLabel = LabelFactory.Create(transform, null, fontSize: 300, fontTypeFace: FontTypeFace.Monospaced);
            countDownLabel.name = "countDownLabel";
            countDownLabel.Color = Color.white;
            countDownLabel.Active = false;

            // Initial visibility. UpdateSydenorPointsViewVisibility recomputes it whenever the
            // find-rider panel is toggled.
            sydenorPointsView.Active = ShouldShowSydenorPoints;
        }

        /// <summary>
        /// Kept separate from Initialize, so TutorialView is null until this is called.
        /// LayoutChildren checks for that.
        /// </summary>
        public void InitTutorialView()
        {
            TutorialView = CreateTutorialView();
        }

        /// <summary>
        /// The base version only flags a relayout. Since Update calls it on every frame, layout is
        /// requested every frame unless a subclass overrides this.
        /// </summary>
        protected virtual void UpdateViewsVisibility()
        {
            NeedsLayoutChildren = true;
        }

        protected override BaseTrainingScreenController CreateController()
        {
            return AddComponent<TrainingScreenController>();
        }

        protected override BaseTrainingSydenorPointsView CreateSydenorPointsView()
        {
            return UIRect.Create<RouteTrainingSydenorPointsView>(transform);
        }

        protected override LevelUpRenderedTextureModelAnimatorView CreateLevelUpView()
        {
            return UIRect.Create<LevelUpRenderedTextureModelAnimatorView>(transform);
        }

        /// <summary>
        /// Must run after Controller.SelectedSportProfile is set. Cycling and Running each get
        /// their own view, and any other profile throws ArgumentOutOfRangeException. Until this
        /// runs, currentValuesView is null and LayoutChildren skips it.
        /// </summary>
        public void CreateCurrentValuesView()
        {
            switch (Controller.SelectedSportProfile)
            {
                case SportProfile.Cycling:
                    currentValuesView = UIRect.Create<CurrentValuesViewCycling>(transform);
                    break;
                case SportProfile.Running:
                    currentValuesView = UIRect.Create<CurrentValuesViewRunning>(transform);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(Controller.SelectedSportProfile));
            }
            Controller.CurrentValuesViewController = currentValuesView.Controller;
            // The current values view's connect-trainer action opens the device screen through the
            // controller.
            currentValuesView.ConnectTrainerAction = Controller.ShowDeviceScreen;

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Coroutine started by ShowCountDown once the countdown reaches zero. It swaps the digit
        /// for the localized start text, shrinks it over one second, then hides the label.
        /// </summary>
        private IEnumerator ShowStartText()
        {
            countDownLabel.Text = I18n.Training.Get("trainingCountdownGoLabel");
            FloatAnimation floatAnim = new FloatAnimation(0f, StartCountDownTextEffectSizeChange, StartCountDownTextEffectDuration);

            while (!floatAnim.IsFinished)
            {
                // The screen can be destroyed while the coroutine is still running. The label is
                // checked on every frame and again after the loop, so it is never touched after
                // destruction.
                if (countDownLabel.IsDestroyed())
                {
                    yield break;
                }

                LayoutCountDown((float)floatAnim.GetValue());
                yield return null;
            }

            if (countDownLabel.IsDestroyed())
            {
                yield break;
            }

            countDownLabel.Active = false;
        }

        /// <summary>
        /// The ratio is added to 1 to get a uniform scale. For example, 0.15 gives a scale of 1.15.
        /// The label is then re-centred on the screen.
        /// </summary>
        private void LayoutCountDown(float ratio)
        {
            countDownLabel.gameObject.transform.localScale = Vector3.one * (1 + ratio);
            countDownLabel.Layout(
                x: 0.5f,
                y: 0.5f,
                anchX: 0.5f,
                anchY: 0.5f);
        }

        /// <summary>
        /// Called repeatedly with the remaining seconds. For timeToStart 2.3 the label shows "3"
        /// and the ratio is 0.3 * 0.5 = 0.15. At 2.0 it shows "3" with ratio 0, so the digit pulses
        /// down once per second.
        /// </summary>
        public void ShowCountDown(float timeToStart)
        {
            countDownLabel.Active = true;
            countDownLabel.Text = string.Format("{0}", (int)timeToStart + 1);
            float countDownRatio = (timeToStart - (int)timeToStart) * CountDownTextEffectSizeChange;
            LayoutCountDown(countDownRatio);

            // Each call with a non-positive time starts a new ShowStartText coroutine, which
            // replaces the digit with the start text.
            if (timeToStart <= 0)
            {
                StartCoroutine(ShowStartText());
            }
        }

        /// <summary>
        /// Create and Update EventStartCountdownDialog
        /// </summary>
        /// <param name="time">Countdown time</param>
        public void UpdateEventStartCountdownDialog(double time)
        {
            // Lazy creation: the first call shows the dialog and marks it as a group ride if
            // needed. Later calls only refresh the displayed time.
            if (eventStartCountdownDialog == null)
            {
                eventStartCountdownDialog = dialogsView.ShowDialog<EventStartCountdownDialog>();

                if (Controller.GroupRideMode)
                {
                    eventStartCountdownDialog.SetGroupRide();
                }
            }

            eventStartCountdownDialog.SetCountdownValue(TimeFormatter.Format(time, TimeFormat.Style4));
        }

        /// <summary>
        /// Hide EventStartCountdown/OnlineRaceStartCountdown Dialog, the dialog should be created from WarmUp dialog or UpdateEventStartCountdownDialog
        /// </summary>
        public void HideOnlineRaceCountdownDialog()
        {
            // Does nothing if no countdown dialog was ever created.
            if (eventStartCountdownDialog == null)
            {
                return;
            }

            eventStartCountdownDialog.Hide();
        }

        /// <summary>
        /// Only acts in tutorial mode. There it replaces every menu button listener with
        /// SkipTutorial and swaps in a 20x20 close icon. Outside the tutorial the menu button is
        /// left unchanged.
        /// </summary>
        public void UpdateMainButton(bool tutorial)
        {
            if (!tutorial)
            {
                return;
            }

            menuButton.OnClick.RemoveAllListeners();
            menuButton.Image.Sprite = Resources.Load<Sprite>(CloseButtonIconPath);
            menuButton.Image.Size = new Vector2(20, 20);
            menuButton.OnClick.AddListener(Controller.SkipTutorial);
        }

        /// <summary>
        /// The pause button is hidden in tutorial mode. Otherwise it shows a stop icon in a race
        /// and a pause icon in a normal ride, drawn at half the sprite's native size.
        /// </summary>
        public void UpdatePauseButton(bool race, bool tutorial)
        {
            if (tutorial)
            {
                pauseButton.Active = false;
                return;
            }

            pauseButton.Active = true;

            string pathToIcon = race ? StopButtonIconPath : PauseButtonIconPath;
            pauseButton.Image.Sprite = Resources.Load<Sprite>(pathToIcon);
            pauseButton.Image.Size = pauseButton.Image.NativeSize / 2;
        }

        /// <summary>
        /// A race cannot be paused, so in race mode the button ends the ride. In a normal ride it
        /// toggles pause through the controller. Clicks are ignored in tutorial mode.
        /// </summary>
        private void PauseButtonClicked()
        {
            if (Controller.TutorialMode)
            {
                return;
            }

            if (Controller.RaceMode)
            {
                Controller.EndRide(true);
            }
            else
            {
                Controller.PauseOrResume();
            }
        }

        protected override void Update()
        {
            base.Update();

            ShowNearbyRidersList = UserSettings.ShowNearbyRiders;
            ShowDetailAltitudeChart = UserSettings.ShowAltitudeDetail;

            // Dialog state is polled from dialogsView each frame instead of being tracked through
            // events.
            TrainingPausedDialogDisplayed = dialogsView.IsDialogDisplayed<TrainingPausedDialog>() || dialogsView.IsDialogDisplayed<EndRaceConfirmationDialog>();
            EndRideConfirmationDialogDisplayed = dialogsView.IsDialogDisplayed<EndTrainingConfirmationDialog>();

            bool warmUpPaused = dialogsView.IsDialogDisplayed<WarmUpDialog>();
            // Training counts as running only when the controller says so and no cool-down,
            // end-training or end-race dialog is on screen.
            bool trainingRunning = !dialogsView.IsDialogDisplayed<CoolDownDialog>() && Controller.TrainingRunning && !dialogsView.IsDialogDisplayed<EndTrainingConfirmationDialog>() && !dialogsView.IsDialogDisplayed<EndRaceConfirmationDialog>();

            // The warm-up dialog blocks pausing except in race mode, where the button acts as
            // stop. For example, a non-race ride showing the warm-up dialog gets a disabled
            // button.
            pauseButton.Interactable = (!warmUpPaused || Controller.RaceMode) && trainingRunning;


            UpdateViewsVisibility();

            if (FindRiderView != null)
            {
                UpdateFindRider();
            }
        }

        /// <summary>
        /// Throttled refresh of the rider search list. It runs only while the panel is active and
        /// at most once per UpdateFindRiderListInterval. The controller updates its list first,
        /// then the view gets the full list and recomputes which riders are visible.
        /// </summary>
        private void UpdateFindRider()
        {
            if (!FindRiderView.Active)
            {
                return;
            }

            if (Clock.SecondsSince(findRiderLastUpdateTimestamp) < UpdateFindRiderListInterval)
            {
                return;
            }

            findRiderLastUpdateTimestamp = Clock.Now;
            Controller.UpdateRidersListIfNeeded();
            FindRiderView.AllRiders = Controller.GetRidersList();
            FindRiderView.UpdateVisibleRiders();
        }

        /// <summary>
        /// Statistics and rider search are mutually exclusive, so opening or closing statistics
        /// always closes the search panel. The points view visibility is recomputed after that,
        /// because it depends on whether the search panel is active. Layout then runs immediately.
        /// </summary>
        public virtual void ToggleStatistics()
        {
            StatisticsView.Active = !StatisticsView.Active;

            if (FindRiderView != null)
            {
                FindRiderView.Active = false;
            }

            UpdateSydenorPointsViewVisibility();

            LayoutChildren();
        }

        /// <summary>
        /// Toggles the rider search panel and always closes statistics. Because ReloadRidersList
        /// ignores inactive panels, the fresh list is loaded only after the panel has been
        /// activated.
        /// </summary>
        public virtual void ToggleFindRider()
        {
            if (FindRiderView != null)
            {
                FindRiderView.Active = !FindRiderView.Active;

                if (FindRiderView.Active)
                {
                    ReloadRidersList(Controller.GetRidersList());
                }
            }

            StatisticsView.Active = false;

            UpdateSydenorPointsViewVisibility();
        }

        /// <summary>
        /// Does nothing when the search panel does not exist or is hidden.
        /// </summary>
        public void ReloadRidersList(List<RiderWrapper> riders)
        {
            if (FindRiderView == null || !FindRiderView.Active)
            {
                return;
            }

            FindRiderView.ReloadRidersList(riders);
        }

        public bool IsAnyDialogDisplayed => dialogsView.IsAnyDialogDisplayed;

        public void InitCurrentLapView(int currentLap, int totalLaps)
        {
            TrainingTimeView.SetLapIndicator(currentLap, totalLaps);
        }

        /// <summary>
        /// Positions the fixed widgets, then stacks the top-centre widgets downward using
        /// setTopBelowView as a running cursor.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (currentValuesView != null)
            {
                currentValuesView.Layout(0, 0, 0, 0, TopCenterWidgetsMiddleInset, TopCenterWidgetsMiddleInset, 0, 0);
            }

            dialogsView.Size = Size;

            TrainingTimeView.Layout(0.5f, 0, 0.5f, 0);
            menuButton.Layout(1, 0, 1, 0, 0, TopCenterWidgetsMiddleInset, TopCenterWidgetsMiddleInset, 0);
            // The inset in the slot where menuButton gets 10 is the menu button's distance from
            // the right edge plus 10. With Width 1920 and menuButton.Left 1860 it is 70, which
            // puts the pause button 10 units left of the menu button.
            pauseButton.Layout(1, 0, 1, 0, 0, TopCenterWidgetsMiddleInset, Width - menuButton.Left + TopCenterWidgetsMiddleInset, 0);

            DetailAltitudeChart.Position = new Vector2(TopCenterWidgetsMiddleInset + UIUtils.GetSafeLeftOffset(), 100f);
            sydenorPointsView.Top = menuButton.Bottom + TopCenterWidgetsMiddleInset;
            sydenorPointsView.Right = Width - TopCenterWidgetsMiddleInset;

            // Example of the cursor: with TrainingTimeView.Bottom 60, the next widget starts at
            // 77. If a live segment view ending at 120 sits there, the drafting indicator starts
            // at 130.
            float setTopBelowView = TrainingTimeView.Bottom + TopCenterWidgetsTopInset;

            if (LiveSegmentProgressView != null && LiveSegmentProgressView.Active)
            {
                LiveSegmentProgressView.CenterX = Width / 2;
                LiveSegmentProgressView.Top = setTopBelowView;
                setTopBelowView = LiveSegmentProgressView.Bottom + TopCenterWidgetsMiddleInset;
            }

            // The drafting indicator is always positioned, but it moves the cursor down only while
            // it is visible.
            DraftingIndicatorView.CenterX = Width / 2;
            DraftingIndicatorView.Top = setTopBelowView;

            if (DraftingIndicatorView.IsVisible)
            {
                setTopBelowView = DraftingIndicatorView.Bottom + TopCenterWidgetsMiddleInset;
            }

            // A detail magnet joins the top-centre stack. A simple magnet sits at the right edge,
            // 80 units down, and when active it pushes the points view below itself, overriding
            // the earlier placement under the menu button.
            if (MagnetView != null)
            {
                switch (MagnetView)
                {
                    case DetailMagnetView detailMagnetView:
                        detailMagnetView.CenterX = Width / 2;
                        detailMagnetView.Top = setTopBelowView;
                        break;
                    case SimpleMagnetView simpleMagnetView:
                        simpleMagnetView.Layout(1, 0, 1, 0, 0, 80, TopCenterWidgetsMiddleInset, 0);

                        if (simpleMagnetView.Active)
                        {
                            sydenorPointsView.Top = simpleMagnetView.Bottom + TopCenterWidgetsMiddleInset;
                        }

                        break;
                }
            }

            // Runs after the stack is positioned, because the notification's minimum top is read
            // from the stacked widgets' bottoms.
            LayoutNotificationView();

            // The nearby riders list starts at 193 when the detail altitude chart, placed at y
            // 100, is active, and at 100 otherwise.
            NearbyRidersView.Layout(0f, 0, 0, 0,
                TopCenterWidgetsMiddleInset + UIUtils.GetSafeLeftOffset(), DetailAltitudeChart.Active ? 193 : 100, 0, 0);

            AltitudeChart.Width = Width;
            AltitudeChart.Layout(0, 1, 0, 1, 0, 0, 0, 0);

            countDownLabel.Size = Size;

            if (splitResultsView != null)
            {
                splitResultsView.Layout(0, 1, 0, 1, TopCenterWidgetsMiddleInset, 0, 0, TopCenterWidgetsMiddleInset);
            }

            if (FindRiderView != null)
            {
                FindRiderView.Layout(0, 0, 0, 0, 230, 0, 0, 0);
                FindRiderView.Size = new Vector2(Size.x - 240, FindRiderView.GetViewHeight());
            }

            if (lapCreatedView != null)
            {
                lapCreatedView.Layout(0.5f, 0.5f, 0.5f, 0.5f);
                // Puts the lap view directly beneath whichever child is currently last in the
                // sibling order.
                lapCreatedView.transform.SetSiblingIndex(transform.childCount - 2);
            }

            if (TutorialView != null && TutorialView.Active)
            {
                TutorialView.Size = Size;
            }

            // Every layout pass starts another coroutine that centres the statistics view one
            // frame later.
            StartCoroutine(LayoutInNextFrame());
        }

        /// <summary>
        /// The notification's minimum top is taken from the lowest stacked widget: detail magnet
        /// first, then drafting indicator, then live segment view, and otherwise the gap under the
        /// training time view.
        /// </summary>
        protected override void LayoutNotificationView()
        {
            notificationView.CenterX = Width / 2;

            float notificationMinTop;

            if (MagnetView != null && MagnetView.Active && MagnetView is DetailMagnetView)
            {
                notificationMinTop = MagnetView.Bottom + TopCenterWidgetsMiddleInset;
            }
            else if (DraftingIndicatorView.IsVisible)
            {
                notificationMinTop = DraftingIndicatorView.Bottom + TopCenterWidgetsMiddleInset;
            }
            else if (LiveSegmentProgressView != null && LiveSegmentProgressView.Active)
            {
                notificationMinTop = LiveSegmentProgressView.Bottom + TopCenterWidgetsMiddleInset;
            }
            else
            {
                notificationMinTop = TrainingTimeView.Bottom + TopCenterWidgetsTopInset;
            }

            // A hidden notification always snaps to the minimum top. A shown notification is moved
            // down only if it sits above that line, so one that is already lower stays where it
            // is.
            if (!notificationView.IsNotificationShown || notificationView.Top < notificationMinTop)
            {
                notificationView.Top = notificationMinTop;
            }

            notificationView.CenterX = Width / 2;
        }

        private IEnumerator LayoutInNextFrame()
        {
            yield return null;

            if (StatisticsView != null)
            {
                StatisticsView.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            }
        }

        /// <summary>
        /// Idempotent. A second call keeps the existing splits view and its controller wiring.
        /// </summary>
        public void ShowSplitsView()
        {
            if (splitResultsView != null)
            {
                return;
            }

            splitResultsView = UIRect.Create<SplitResultsView>(transform);
            Controller.SplitsController = splitResultsView.Controller;

            NeedsLayoutChildren = true;
        }

        public void HideSplitsView()
        {
            if (splitResultsView == null)
            {
                return;
            }

            Destroy(splitResultsView.gameObject);
        }

        /// <summary>
        /// Ignored in tutorial mode. Any open end-training confirmation is hidden first, so the
        /// paused dialog is the only one offering resume or finish. Finishing closes the screen as
        /// well.
        /// </summary>
        public void ShowTrainingPausedDialog()
        {
            if (Controller.TutorialMode)
            {
                return;
            }

            EndTrainingConfirmationDialog endTrainingConfirmationDialogView = dialogsView.GetDialog<EndTrainingConfirmationDialog>();

            if (endTrainingConfirmationDialogView != null)
            {
                endTrainingConfirmationDialogView.Hide();
            }

            TrainingPausedDialog dialog = dialogsView.ShowDialog<TrainingPausedDialog>();

            dialog.MainButtonClickAction = () => Controller.ResumeTraining();
            dialog.RightButtonClickAction = () => {
                Controller.FinishTraining();
                Controller.Close();
            };
        }

        /// <summary>
        /// The confirmation is only shown once. Confirming finishes the training and closes the
        /// screen.
        /// </summary>
        public void ShowSkipTutorialConfirmationDialog()
        {
            if (dialogsView.IsDialogDisplayed<SkipTutorialDialog>())
            {
                return;
            }

            SkipTutorialDialog dialog = dialogsView.ShowDialog<SkipTutorialDialog>();
            dialog.MainButtonClickAction = () => {
                Controller.FinishTraining();
                Controller.Close();
            };
        }

        /// <summary>
        /// Shows the dialog once and schedules HideGroupRideLeaderDisconnectedDialog by name after
        /// 10 seconds. Repeat calls while it is displayed return early, so no second hide is
        /// scheduled.
        /// </summary>
        public void ShowGroupRideLeaderDisconnectedDialog()
        {
            if (dialogsView.IsDialogDisplayed<GroupRideLeaderDisconnectedDialog>())
            {
                return;
            }

            dialogsView.ShowDialog<GroupRideLeaderDisconnectedDialog>();

            Invoke(nameof(HideGroupRideLeaderDisconnectedDialog), 10);
        }

        public void HideGroupRideLeaderDisconnectedDialog()
        {
            dialogsView.HideDialog<GroupRideLeaderDisconnectedDialog>();
        }

        /// <summary>
        /// Escape handler of the event-mode warm-up dialog: it ends warm-up and leaves the screen.
        /// </summary>
        private void CancelWarmupAction()
        {
            Controller.FinishWarmUp();
            Controller.Close();
        }

        /// <summary>
        /// In event mode the start countdown dialog is shown together with a warm-up dialog whose
        /// main button and footer are hidden. There, escape is the only way out. Otherwise the main
        /// button ends warm-up and starts training.
        /// </summary>
        public void ShowWarmUpDialog(bool eventMode)
        {
            if (eventMode)
            {
                eventStartCountdownDialog = dialogsView.ShowDialog<EventStartCountdownDialog>();

                if (Controller.GroupRideMode)
                {
                    eventStartCountdownDialog.SetGroupRide();
                }

                warmUpDialog = dialogsView.ShowDialog<WarmUpDialog>();
                warmUpDialog.MainButton.Active = false;
                warmUpDialog.FooterInfoTextLabel.Active = false;
                warmUpDialog.EscapeAction = CancelWarmupAction;
            }
            else
            {
                warmUpDialog = dialogsView.ShowDialog<WarmUpDialog>();
                warmUpDialog.MainButtonClickAction = () => {
                    Controller.FinishWarmUp();
                    Controller.StartTraining();
                };
            }
        }

        public virtual void UpdateLapButton(bool isMultiLap)
        {
            NeedsLayoutChildren = true;
        }

        public void HideDialog<T>() where T : BaseDialog
        {
            dialogsView.HideDialog<T>();
        }

        /// <summary>
        /// Clears the field after hiding, which turns later SetWarmUpData calls into no-ops.
        /// </summary>
        public void HideWarmUpDialog()
        {
            if (warmUpDialog == null)
            {
                return;
            }

            warmUpDialog.Hide();
            warmUpDialog = null;
        }

        /// <summary>
        /// Escape works only when this screen is on top and no dialog is open. It then closes
        /// statistics first, else rider search, and otherwise opens the menu.
        /// </summary>
        public override void OnEscape()
        {
            if (!IsOnTop)
            {
                return;
            }

            if (dialogsView.IsAnyDialogDisplayed)
            {
                return;
            }

            if (StatisticsView != null && StatisticsView.Active)
            {
                ToggleStatistics();
            }
            else if (FindRiderView != null && FindRiderView.Active)
            {
                ToggleFindRider();
            }
            else
            {
                Controller.ShowMenu();
            }
        }

        /// <summary>
        /// Confirming the cool-down finishes it and closes the screen. The dialog is stored so
        /// SetCoolDownData can update it.
        /// </summary>
        public void ShowCooldownDialog()
        {
            coolDownDialog = dialogsView.ShowDialog<CoolDownDialog>();
            coolDownDialog.MainButtonClickAction = () => {
                Controller.FinishCoolDown();
                Controller.Close();
            };
        }

        /// <summary>
        /// Clears the field after hiding, so SetCoolDownData stops updating it.
        /// </summary>
        public void HideCoolDownDialog()
        {
            if (coolDownDialog == null)
            {
                return;
            }

            coolDownDialog.Hide();
            coolDownDialog = null;
        }

        /// <summary>
        /// Async void: the rest of the method runs after the controller has resolved the next
        /// route. If no route is found, the ride is finished and closed, and a failure event is
        /// sent with -1 in place of a route id.
        /// </summary>
        public async void ShowRideNextDialog()
        {
            var nextRoute = await Controller.GetRideNextRoute();

            if (nextRoute == null)
            {
                Controller.FinishTraining();
                Controller.Close();
                new RideNextAnalytics(analyticEventManager).SetActionType(RideNextAnalytics.ActionType.FailedToShowDialog, false, -1).Send();
                return;
            }

            // Three outcomes each send their own analytics action. Declining by click closes the
            // screen. Accepting by click or by pedalling both run rideNextAction with the same
            // route.
            RideNextDialog dialog = dialogsView.ShowDialog<RideNextDialog>();
            dialog.Set(nextRoute, Controller.TutorialMode);
            dialog.MainButtonClickAction = () => {
                new RideNextAnalytics(analyticEventManager).SetActionType(RideNextAnalytics.ActionType.DeclineViaClick, false, nextRoute.Id).Send();
                Controller.Close();
            };

            Action rideNextAction = () => {
                Controller.RideNext(nextRoute);
            };

            dialog.RightButtonClickAction = () => {
                new RideNextAnalytics(analyticEventManager).SetActionType(RideNextAnalytics.ActionType.AcceptViaClick, true, nextRoute.Id).Send();
                rideNextAction();
            };

            dialog.RideNextAction = () => {
                new RideNextAnalytics(analyticEventManager).SetActionType(RideNextAnalytics.ActionType.AcceptViaPedalling, true, nextRoute.Id).Send();
                rideNextAction();
            };
        }

        /// <summary>
        /// Returns early only when the split list is non-null and empty and there is no user
        /// result. A null list gives a null count, so it does not return early. An open results
        /// dialog is reused and refreshed with the new results.
        /// </summary>
        public void ShowResultsDialog(List<UserSplitResultData> splitResults, UserSplitResultData userResult)
        {
            if (splitResults?.Count == 0 && userResult == null)
            {
                return;
            }

            ResultsDialog dialog = dialogsView.GetDialog<ResultsDialog>();

            if (dialog == null)
            {
                dialog = dialogsView.ShowDialog<ResultsDialog>();
            }

            dialog.Controller.SetResults(splitResults, userResult);
        }

        /// <summary>
        /// In a race, the end-race dialog is set to group ride mode, or to time trial mode when the
        /// session is not an online race. Online races get neither setting. In both kinds of dialog
        /// the main button resumes.
        /// </summary>
        public virtual void ShowEndTrainingConfirmationDialog(bool race)
        {
            TwoButtonDialog dialog;

            if (race)
            {
                dialog = dialogsView.ShowDialog<EndRaceConfirmationDialog>();

                if (Controller.GroupRideMode)
                {
                    ((EndRaceConfirmationDialog)dialog).SetGroupRideMode();
                }
                else if (!Controller.OnlineRaceMode)
                {
                    ((EndRaceConfirmationDialog)dialog).SetTimeTrialMode();
                }
            }
            else
            {
                dialog = dialogsView.ShowDialog<EndTrainingConfirmationDialog>();
            }

            dialog.MainButtonClickAction = () => Controller.ResumeTraining();

            // Positions are saved before finishing. A race then moves into cool-down, while a
            // normal ride closes the screen.
            dialog.RightButtonClickAction = () => {
                Controller.SaveLastPositions();
                Controller.FinishTraining();

                if (race)
                {
                    Controller.StartCoolDown();
                }
                else
                {
                    Controller.Close();
                }
            };
        }

        /// <summary>
        /// Shows the dialog only if it is not already open. The force-close action is wired only
        /// when the dialog is created.
        /// </summary>
        public void ShowEndOnlineRaceConfirmationDialog()
        {
            EndOnlineRaceConfirmationDialog dialog = dialogsView.GetDialog<EndOnlineRaceConfirmationDialog>();

            if (dialog == null)
            {
                dialog = dialogsView.ShowDialog<EndOnlineRaceConfirmationDialog>();
                dialog.MainButtonClickAction = () => Controller.ForceClose();
            }
        }

        public void ShowContinueOrRestartDialog()
        {
            if (dialogsView.IsDialogDisplayed<ResumeOrRestartDialog>())
            {
                return;
            }

            ResumeOrRestartDialog dialog = dialogsView.ShowDialog<ResumeOrRestartDialog>();
            dialog.MainButtonClickAction = Controller.ResumeFromSavedPosition;
        }

        /// <summary>
        /// Pauses the restart dialog's timeout button while the rider is not moving and resumes it
        /// once they move. Does nothing when the dialog is not open.
        /// </summary>
        public void CheckAndUpdateContinueOrRestartDialog(bool moving)
        {
            ResumeOrRestartDialog resumeOrRestartDialog = dialogsView.GetDialog<ResumeOrRestartDialog>();

            if (resumeOrRestartDialog == null)
            {
                return;
            }

            TimeoutButton timeoutButton = resumeOrRestartDialog.RightButton as TimeoutButton;

            if (!moving)
            {
                timeoutButton.Pause();
            }
            else
            {
                timeoutButton.Unpause();
            }
        }

        /// <summary>
        /// Returns whether an open dialog was found and hidden.
        /// </summary>
        public bool HideEndOnlineRaceConfirmationDialog()
        {
            EndOnlineRaceConfirmationDialog dialog = dialogsView.GetDialog<EndOnlineRaceConfirmationDialog>();

            if (dialog == null)
            {
                return false;
            }

            dialog.Hide();
            return true;
        }

        public void ShowLap(Lap lap)
        {
            FlashMessageFactory.Create(I18n.Training.Get("trainingLapCreatedMessageText"), FlashMessageType.Info, FlashMessageLocation.Bottom, 6).Show();
        }

        /// <summary>
        /// Creates a lap summary view, requests layout so it is centred, and schedules HideLapView
        /// after TopCenterWidgetsMiddleInset seconds.
        /// </summary>
        public void ShowLap(Lap last, Lap best, int currentLap, int totalLaps)
        {
            lapCreatedView = UIRect.Create<LapCreatedView>(transform);
            lapCreatedView.Set(last, best, currentLap, totalLaps);
            NeedsLayoutChildren = true;
            Invoke(nameof(HideLapView), TopCenterWidgetsMiddleInset);
        }

        /// <summary>
        /// Destroys whatever lap view the field points at when the scheduled call fires.
        /// </summary>
        private void HideLapView()
        {
            if (lapCreatedView != null)
            {
                Destroy(lapCreatedView.gameObject);
            }
        }

        public void ShowTimeTrialBikeNotAllowed()
        {
            FlashMessageFactory.Create(I18n.Training.Get("timeTrialBikeNotAllowedForRace"), FlashMessageType.Info, FlashMessageLocation.Bottom, 6).Show();
        }

        public void SetTrainingTime(double time)
        {
            TrainingTimeView.SetTrainingTime(time);
        }

        /// <summary>
        /// No-op unless the warm-up dialog is open. NaN inputs appear as "N/A", as described in
        /// FormatWarmupCooldownData.
        /// </summary>
        public void SetWarmUpData(double resistance, double heartRate, double time)
        {
            if (warmUpDialog == null)
            {
                return;
            }

            (string power, string heartRateValue, string trainingTime) = FormatWarmupCooldownData(resistance, heartRate, time);

            warmUpDialog.SetPower(power);
            warmUpDialog.SetHeartRate(heartRateValue);
            warmUpDialog.SetTrainingTime(trainingTime);
        }

        /// <summary>
        /// Same as SetWarmUpData, but for the cool-down dialog.
        /// </summary>
        public void SetCoolDownData(double resistance, double heartRate, double time)
        {
            if (coolDownDialog == null)
            {
                return;
            }

            (string power, string heartRateValue, string trainingTime) = FormatWarmupCooldownData(resistance, heartRate, time);

            coolDownDialog.SetPower(power);
            coolDownDialog.SetHeartRate(heartRateValue);
            coolDownDialog.SetTrainingTime(trainingTime);
        }

        /// <summary>
        /// An existing view is only shown again, so only a newly created view receives the segment
        /// name. A new view is forced hidden without animation before Show, so an animated show
        /// starts from the hidden state. As first sibling it draws behind the other children.
        /// </summary>
        public void ShowLiveSegmentProgressView(string segmentName, bool animated = false)
        {
            if (LiveSegmentProgressView != null)
            {
                LiveSegmentProgressView.Show(animated);
                return;
            }

            LiveSegmentProgressView = UIRect.Create<LiveSegmentProgressView>(transform, name: nameof(LiveSegmentProgressView));
            LiveSegmentProgressView.SetName(segmentName);
            LiveSegmentProgressView.Hide(false);
            LiveSegmentProgressView.Show(animated);

            LiveSegmentProgressView.SetAsFirstSibling();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The view is destroyed and the field cleared only in the hide completion callback. The
        /// null check there covers the field having been cleared in the meantime. The final
        /// relayout closes the gap in the top-centre stack.
        /// </summary>
        public void HideLiveSegmentProgressView(bool animated = false)
        {
            if (LiveSegmentProgressView == null)
            {
                return;
            }

            LiveSegmentProgressView.Hide(animated, () => {
                if (LiveSegmentProgressView != null)
                {
                    Destroy(LiveSegmentProgressView.gameObject);
                    LiveSegmentProgressView = null;
                }

                NeedsLayoutChildren = true;
            });
        }

        /// <summary>
        /// No-op when no live segment view exists. Distance is formatted in the given unit system,
        /// and time uses TimeFormat.Style16.
        /// </summary>
        public void UpdateLiveSegmentProgressView(float progress, double remainingDistance, double time, UnitSystem unitSystem)
        {
            if (LiveSegmentProgressView == null)
            {
                return;
            }

            LiveSegmentProgressView.SetProgress(progress);

            string formattedDistance = Sydenor.Utils.Units.FormatDistance(remainingDistance, unitSystem);
            LiveSegmentProgressView.SetDistance(formattedDistance);

            string formattedTime = TimeFormatter.Format(time, TimeFormat.Style16);
            LiveSegmentProgressView.SetTime(formattedTime);
        }

        private void UpdateSydenorPointsViewVisibility()
        {
            sydenorPointsView.Active = ShouldShowSydenorPoints;
        }

        /// <summary>
        /// The points view is shown only for cycling, and only while the rider search panel is
        /// hidden.
        /// </summary>
        private bool ShouldShowSydenorPoints => controller.SelectedSportProfile == SportProfile.Cycling && !IsFindRiderViewVisible;

        private bool IsFindRiderViewVisible => FindRiderView != null && FindRiderView.Active;

        /// <summary>
        /// Power and heart rate become "N/A" when NaN. For example, resistance NaN with heart rate
        /// 140 gives "N/A" for power and a formatted value for heart rate. The time is always
        /// formatted with TimeFormat.Style1.
        /// </summary>
        private static (string power, string heartRateValue, string trainingTime) FormatWarmupCooldownData(double resistance, double heartRate, double time)
        {
            string powerString = !double.IsNaN(resistance) ? Sydenor.Utils.Units.FormatPowerValue(resistance) : "N/A";
            string heartRateString = !double.IsNaN(heartRate) ? Sydenor.Utils.Units.FormatHeartRateValue(heartRate) : "N/A";
            string timeString = TimeFormatter.Format(time, TimeFormat.Style1);

            return (powerString, heartRateString, timeString);
        }
    }
}

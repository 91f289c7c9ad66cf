/*
 * Builds the desktop training screen on top of TrainingScreenBase: it supplies desktop variants of
 * the shared sub-views, adds a view-toggle button and a lap button next to the pause button, and
 * keeps a focus-navigation graph over the screen's controls. UpdateNavigation clears the graph and
 * rebuilds it from the controls that are active at that moment. It is hooked to altitude pin
 * creation, rider list changes, dialog count changes, panel toggles and video-mode button changes.
 * Start and UpdateNavigation depend on ChangeViewButton and the navigation component that
 * Initialize creates.
 */
using Sydenor.Backend.Training;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Training.Dialog.Results;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Statistics;
using Sydenor.UI.Training.Tutorial;
using PeldaRia;
using PeldaRia.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Button = UnityEngine.UI.Button;
using JetBrains.Annotations;
using Sydenor.Backend.AR;
using Sydenor.Backend.Event;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Workout;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.UI.Training.MultiLap;
using PeldaRia.AR;

namespace Sydenor.UI.Training
{
    public class TrainingScreenDesktop : TrainingScreenBase
    {
        /// <summary>
        /// Resource paths passed to Resources.Load for the lap icon and for the two icons the
        /// view-toggle button switches between.
        /// </summary>
        private const string LapButtonIconPath = "Images/Icons/icon-lap";
        private const string VideoButtonIconPath = "Images/Icons/menu-video";
        private const string MapButtonIconPath = "Images/Icons/menu-map";

        /// <summary>
        /// Created in Initialize. UpdateNavigation does nothing while this component is disabled.
        /// </summary>
        protected Common.Navigation.UINavigation navigation;
        public UIButton LapButton { get; private set; }
        public UIButton ChangeViewButton { get; private set; }

        protected override NearbyRidersViewBase CreateNearbyRidersView()
        {
            return UIRect.Create<NearbyRidersViewDesktop>(transform);
        }

        protected override StatisticsViewBase CreateStatisticsView()
        {
            return UIRect.Create<StatisticsViewDesktop>(transform);
        }

        protected override RidersViewBase CreateRidersView()
        {
            return UIRect.Create<RidersViewDesktop>(transform);
        }
        
        protected override MagnetViewBase CreateMagnetView()
        {
            return UIRect.Create<DetailMagnetView>(transform);
        }

        protected override TutorialViewBase CreateTutorialView()
        {
            return UIRect.Create<TutorialViewDesktop>(transform);
        }

        protected override void Start()
        {
            base.Start();
            UpdateChangeViewButtonVisibility();
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // This is an assignment, so it replaces any earlier handler. The graph is rebuilt once
            // the main rider pin exists, so the pin can become a focus target.
            AltitudeChart.MainRiderPinCreated = UpdateNavigation;

            ChangeViewButton = ButtonFactory.CreateBlack(transform, null, null);
            ChangeViewButton.name = "ChangeViewButton";
            // Map switches to Video, and any other mode switches to Map.
            ChangeViewButton.OnClick.AddListener(() => Controller.ViewMode = Controller.ViewMode == TrainingViewMode.Map? TrainingViewMode.Video : TrainingViewMode.Map);
            LapButton = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(LapButtonIconPath));
            LapButton.name = "LapButton";
            // The lap icon is drawn at half its native size.
            LapButton.Image.Size = LapButton.Image.NativeSize / 2;
            // Each click asks the controller for a new lap and shows it right away.
            LapButton.OnClick.AddListener(() =>
            {
                var lap = Controller.CreateLap();
                ShowLap(lap);
            });
            // Visible rider rows are navigation nodes, so any change to them needs a rebuild.
            FindRiderView.RidersListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);

            // The dialogs view is moved after the buttons created above, so dialogs draw on top of
            // them.
            dialogsView.SetAsLastSibling();

            navigation = gameObject.AddComponent<Common.Navigation.UINavigation>();
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;
        }

        /// <summary>
        /// The icon shows the mode that a click switches to: the video icon in Map mode and the map
        /// icon in Video mode. Any other mode keeps the current icon, which is then drawn at a
        /// quarter of its native size and centered.
        /// </summary>
        public void UpdateChangeViewButton(TrainingViewMode viewMode)
        {
            UpdateChangeViewButtonVisibility();
            if (viewMode == TrainingViewMode.Map)
            {
                ChangeViewButton.Icon = Resources.Load<Sprite>(VideoButtonIconPath);
            }
            else if (viewMode == TrainingViewMode.Video)
            {
                ChangeViewButton.Icon = Resources.Load<Sprite>(MapButtonIconPath);
            }
            ChangeViewButton.Image.Size = ChangeViewButton.Image.NativeSize / 4;
            ChangeViewButton.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0);
        }

        public override void UpdateLapButton(bool isMultiLap)
        {
            base.UpdateLapButton(isMultiLap);
            // The manual lap button is hidden on multi-lap routes and in the tutorial.
            LapButton.Active = !isMultiLap && !Controller.TutorialMode;
        }

        protected override void UpdateViewsVisibility()
        {
            // With statistics closed, the charts and the nearby riders list follow their own
            // flags. With statistics open, they stay visible only up to UI scale 1.1. For example,
            // at scale 1.2 all three are hidden.
            if (!StatisticsView.Active)
            {
                Controller.AltitudeChartController.SetVisibility(true);
                Controller.DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);
                Controller.NearbyRidersController.SetVisibility(ShowNearbyRidersList);
            }
            else
            {
                var scale = Controller.UIScale;
                if (scale <= 1.1f)
                {
                    Controller.AltitudeChartController.SetVisibility(true);
                    Controller.DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);
                    Controller.NearbyRidersController.SetVisibility(ShowNearbyRidersList);
                }
                else
                {
                    Controller.AltitudeChartController.SetVisibility(false);
                    Controller.DetailAltitudeChartController.SetVisibility(false);
                    Controller.NearbyRidersController.SetVisibility(false);
                }
                // Statistics are drawn in the large size from scale 1.3 up. So 1.2 hides the
                // charts and keeps the small size, while 1.3 hides the charts and uses the large
                // size.
                Controller.StatisticsController.SetSize(scale >= 1.3f);
            }
            // Base visibility handling runs after the controller visibilities are set here.
            base.UpdateViewsVisibility();
        }

        public override void ToggleFindRider()
        {
            base.ToggleFindRider();
            // Opening or closing the rider search adds or removes focusable controls, so the graph
            // is rebuilt.
            UpdateNavigation();
        }

        public override void ToggleStatistics()
        {
            base.ToggleStatistics();
            // The statistics toggle changes which controls can take focus, so the graph is
            // rebuilt.
            UpdateNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The horizontal offset is measured from the pause button's left edge plus a 10-unit
            // gap, which puts the lap button just beside it.
            LapButton.Layout(1, 0, 1, 0, 0, 10, Width - pauseButton.Left + 10, 0);
            // The view-toggle button sits beside the lap button when that button is active, and
            // beside the pause button otherwise.
            ChangeViewButton.Layout(1, 0, 1, 0, 0, 10, LapButton.Active? Width - LapButton.Left + 10 : Width - pauseButton.Left + 10, 0);
            // Video-mode buttons are then placed relative to the view-toggle button, so it has to
            // be laid out first.
            LayoutVideoModeButtons(ChangeViewButton);
        }

        public override bool ShowVideoModeButtons
        {
            get => showVideoModeButtons;
            set
            {
                // Returning early when nothing changed avoids a needless graph rebuild.
                if (showVideoModeButtons == value)
                {
                    return;
                }
                base.ShowVideoModeButtons = value;
                UpdateNavigation();
            }
        }

        /// <summary>
        /// Rebuilds the focus graph from scratch. Each active control becomes a node, and the
        /// controls are joined left and right in a ring. Up and down lead to a dialog, the rider
        /// list or the altitude pin. Dialog or list navigation is then attached, and the default
        /// focus is chosen.
        /// </summary>
        public void UpdateNavigation()
        {
            // The graph is built once the current values view exists.
            if (!navigation.enabled || currentValuesView == null)
            {
                return;
            }

            // Clearing first drops nodes for controls that may have been hidden since the last
            // rebuild.
            navigation.Clear();

            // The menu and current values nodes are added every time. Every other bar node is null
            // when its control is inactive, and the fallback chains below skip over null nodes.
            var menuNode = navigation.Add(menuButton.ButtonComponent); 
            var pauseNode = pauseButton.Active ? navigation.Add(pauseButton.ButtonComponent) : null;
            var lapNode = LapButton.Active ? navigation.Add(LapButton.ButtonComponent) : null; 
            var changeViewNode = ChangeViewButton.Active ? navigation.Add(ChangeViewButton.ButtonComponent) : null;
            var frontModeNode = ShowVideoModeButtons? navigation.Add(videoModeFrontButton.ButtonComponent) : null;
            var panoModeNode = ShowVideoModeButtons? navigation.Add(videoModePanoButton.ButtonComponent) : null;
            var rearModeNode = ShowVideoModeButtons? navigation.Add(videoModeRearButton.ButtonComponent) : null;

            var currentVolume = navigation.Add(currentValuesView.ButtonComponent);
            var search = FindRiderView == null || !FindRiderView.ActiveInHierarchy ? null : navigation.Add(FindRiderView.SearchInputField.InputFieldComponent);
            var genderFilter = FindRiderView == null || !FindRiderView.ActiveInHierarchy ? null : navigation.Add(FindRiderView.GenderFilterSelectionDropdown.ButtonComponent);
            // The altitude pin is focusable only when the chart controller allows it to be
            // dragged.
            var pin = AltitudeChart.MainRiderPin == null || !((TrainingAltitudeChartController)AltitudeChart.Controller).AllowPinDrag? null : navigation.Add(AltitudeChart.MainRiderPin.Button.ButtonComponent);

            var (dialogLeftNode, dialogRightNode) = GetDialogNodes();

            // These nodes are empty unless the rider search is open and no dialog is showing.
            var (riderListNodes, riderListScrollUpNode, riderListScrollDownNode) = GetRiderListNodes();
            
            // Every bar node's Up goes to the pin, else the rightmost dialog, else the list's
            // scroll-down node. Down goes to the leftmost dialog, else scroll-up, else the pin.
            // Either may be null when none exist.
            var notificationNode = pin ?? dialogRightNode ?? riderListScrollDownNode;
            var notificationRightNode = dialogLeftNode ?? riderListScrollUpNode ?? pin;
            // Each chain picks the nearest present neighbour around the ring. For example, with
            // the video-mode buttons hidden, the rear, pano and front steps all fall through to
            // the view-toggle button. With lap and pause also inactive, they fall through to the
            // menu.
            var pauseOrMenu = pauseNode ?? menuNode;
            var lapOrPauseOrNotification = lapNode ?? pauseOrMenu;
            var changeViewOrLapOrMenu = changeViewNode ?? lapOrPauseOrNotification ?? pauseOrMenu;
            var frontOrChangeViewOrMenu = frontModeNode ?? changeViewOrLapOrMenu;
            var panoOrChangeViewOrFront = panoModeNode ?? frontOrChangeViewOrMenu;
            var rearOrChangeViewOrPano = rearModeNode ?? panoOrChangeViewOrFront;
            var lastOrChangeViewOrMenu = genderFilter ?? search ?? currentVolume;
            var rearOrCurrentVolumeOrSearch = rearModeNode ?? lastOrChangeViewOrMenu;
            var panoOrCurrentVolumeOrSearch = panoModeNode ?? rearOrCurrentVolumeOrSearch;
            var frontOrCurrentVolumeOrSearch = frontModeNode ?? panoOrCurrentVolumeOrSearch;
            var changeViewOrCurrentVolumeOrSearch = changeViewNode ?? frontOrCurrentVolumeOrSearch;
            var lapOrChangeViewOrNotification = lapNode ?? changeViewOrCurrentVolumeOrSearch ?? lastOrChangeViewOrMenu;
            var pauseOrLapOrNotification = pauseNode ?? lapOrChangeViewOrNotification ?? changeViewOrCurrentVolumeOrSearch ?? lastOrChangeViewOrMenu;

            // With every control present, the ring runs menu, current values, search, gender
            // filter, rear, pano, front, view toggle, lap, pause and back to the menu. Right moves
            // forward along this ring and Left moves back.
            currentVolume
                .Left(menuNode)
                .Right(search ?? rearOrChangeViewOrPano)
                .Down(notificationRightNode)
                .Up(notificationNode);

            // The null-conditional calls skip links for controls that are absent from the graph
            // this time.
            genderFilter?
                .Left(search)
                .Right(rearOrChangeViewOrPano)
                .Down(notificationRightNode)
                .Up(notificationNode);

            search?
                .Left(currentVolume)
                .Right(genderFilter ?? rearOrChangeViewOrPano)
                .Down(notificationRightNode)
                .Up(notificationNode);

            changeViewNode?
                .Left(frontOrCurrentVolumeOrSearch)
                .Right(lapOrPauseOrNotification)
                .Down(notificationRightNode)
                .Up(notificationNode);

            frontModeNode?
                .Left(panoOrCurrentVolumeOrSearch)
                .Right(changeViewOrLapOrMenu)
                .Down(notificationRightNode)
                .Up(notificationNode);

            panoModeNode?
                .Left(rearOrCurrentVolumeOrSearch)
                .Right(frontOrChangeViewOrMenu)
                .Down(notificationRightNode)
                .Up(notificationNode);

            rearModeNode?
                .Left(lastOrChangeViewOrMenu)
                .Right(panoOrChangeViewOrFront)
                .Down(notificationRightNode)
                .Up(notificationNode);

            lapNode?
                .Left(changeViewOrCurrentVolumeOrSearch)
                .Right(pauseOrMenu)
                .Down(notificationRightNode)
                .Up(notificationNode);

            pauseNode?
                .Left(lapOrChangeViewOrNotification)
                .Right(menuNode)
                .Down(notificationRightNode)
                .Up(notificationNode);

            menuNode
                .Left(pauseOrLapOrNotification)
                .Right(currentVolume)
                .Down(notificationRightNode)
                .Up(notificationNode);

            // From the pin, Down returns to the menu. Up goes to the rightmost dialog or the list,
            // or falls back to the menu.
            pin?
                .Down(menuNode)
                .Up(dialogRightNode ?? riderListScrollDownNode ?? menuNode);

            // Dialog or list navigation leaves toward the view-toggle button, falling back to the
            // lap, pause or menu node.
            var dialogNotificationNode = changeViewOrLapOrMenu;
            // Dialog navigation is attached only when the first eligible dialog gave a left node.
            // Otherwise, list navigation is attached while the rider search is active.
            if (dialogLeftNode != null)
            {
                navigation.CreateDialogsNavigation(dialogsView, dialogLeftNode, dialogRightNode, pin ?? dialogNotificationNode, dialogNotificationNode);
            }
            else if (FindRiderView != null && FindRiderView.Active)
            {
                NavigationNodesFactory.CreateListNavigation(riderListNodes, currentVolume, null, pin ?? dialogNotificationNode, dialogNotificationNode);
            }

            // Focus starts on the leftmost dialog button when there is one, and on the menu
            // otherwise.
            if (dialogLeftNode != null)
            {
                navigation.Default = dialogLeftNode;
            }
            else
            {
                navigation.Default = menuNode;
            }
            
            // Topology is updated only after every link is set.
            navigation.UpdateTopology();
        }

        /// <summary>
        /// Skips empty dialogs, results dialogs and dialogs without a main button. The left node
        /// comes from the first eligible dialog, but only if its main button is active; if it is
        /// inactive, the loop stops with no left node. The right node comes from the last eligible
        /// dialog, whatever its button state. With one eligible dialog, the button is added once
        /// for each side.
        /// </summary>
        private (Node dialogLeft, Node dialogRight) GetDialogNodes()
        {
            Node dialLeftNode = null;
            Node dialRightNode = null;
            for (var i = 0; i < dialogsView.GetDialogsCount(); i++)
            {
                var dialog = dialogsView.GetDialog(i);
                if (dialog == null || dialog is ResultsDialog || dialog.MainButton == null)
                {
                    continue;
                }
                if (dialog.MainButton == null || !dialog.MainButton.Active)
                {
                    break;
                }
                dialLeftNode = navigation.Add(dialog.MainButton.ButtonComponent);
                break;
            }
            for (var i = dialogsView.GetDialogsCount() - 1; i >= 0; i--)
            {
                var dialog = dialogsView.GetDialog(i);
                if (dialog == null || dialog is ResultsDialog || dialog.MainButton == null)
                {
                    continue;
                }
                dialRightNode = navigation.Add(dialog.MainButton.ButtonComponent);
                break;
            }

            return (dialLeftNode, dialRightNode);
        }

        /// <summary>
        /// List nodes are collected only when no dialog is open and the rider search is active.
        /// Otherwise an empty list and null scroll nodes are returned, which the fallback chains
        /// pass over.
        /// </summary>
        private (List<Node> riderListNodes, Node riderListScrollUpNode, Node riderListScrollDownNode) GetRiderListNodes()
        {
            if (dialogsView.GetDialogsCount() == 0 && FindRiderView != null && FindRiderView.Active)
            {
                return navigation.GetListNodes(FindRiderView.RidersListView);
            }

            return (new List<Node>(), null, null);
        }

        private void UpdateChangeViewButtonVisibility()
        {
            // The view toggle is hidden when no video is available and in the tutorial.
            ChangeViewButton.Hidden = !Controller.VideoAvailable || Controller.TutorialMode;
        }
    }
}

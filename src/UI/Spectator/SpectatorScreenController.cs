/*
 * Runs a watch-only route screen that shows riders relayed by a multiplayer server instead of a
 * training of its own. Initialize sorts the route's splits, prepares an empty result for each
 * split, wires the altitude chart and opens a watch network controller, using the race variant
 * when an event is set. Network events then add and remove NetRider objects, giving each a local
 * id, and keep the split results. Update drives the network, the riders, the update resolver and
 * the chart every frame. One followed rider steers the video, map, splits view and chart, and
 * Close unhooks the events before ending the client.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Event;
using Sydenor.Backend.Network;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Training;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.RidersList;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
    /// <summary>
    /// Watches the riders of a route's or a race's room: no training of its own, the video, the AR
    /// and the map follow one of the riders the multiplayer server relays, and a race's split
    /// results come from the server.
    /// </summary>
    public class SpectatorScreenController : BaseRouteTrainingScreenController
    {
        private readonly List<NetRider> riders = new List<NetRider>();
        /// <summary>
        /// Holds one entry per split from Initialize on, so OnSplitDataChanged can assign results
        /// without a missing key.
        /// </summary>
        private readonly Dictionary<RouteDetailSplitData, RouteSplitResultData> splitResults = new Dictionary<RouteDetailSplitData, RouteSplitResultData>();
        private List<RouteDetailSplitData> splits;
        private IRouteRider followedRider;
        /// <summary>
        /// Counter behind the local ids that OnRiderConnected hands out: the first rider gets 1,
        /// and ids are never reused after a disconnect.
        /// </summary>
        private int lastRiderId;
        /// <summary>
        /// -1 while no split is fixed; FixCameraOnSplit sets it and ShowSplitsResults passes it to
        /// the view.
        /// </summary>
        private int currentSplitIndex = -1;
        /// <summary>
        /// Time of Start; each rider is updated with the seconds elapsed since then.
        /// </summary>
        private float startTime;
        /// <summary>
        /// Set by connect and disconnect events, so the riders list is rebuilt at most once per
        /// frame in Update.
        /// </summary>
        private bool needsUpdateRidersList;

        private SpectatorScreenDesktop Screen => screen as SpectatorScreenDesktop;
        private EventData OnlineRace => settings.EventData;

        /// <summary>
        /// Must be assigned before Initialize, which uses it directly.
        /// </summary>
        public TrainingAltitudeChartController AltitudeChartController { get; set; }

        protected override bool AllowsSydenorPointsUpdate => false;

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("spectator");
        }

        protected override void Start()
        {
            base.Start();
            startTime = Time.time;
            ViewMode = TrainingViewMode.Map;
        }

        public override void Initialize(TrainingScreenSettings settings)
        {
            base.Initialize(settings);

            // Sorted by distance: the splits view and the race server index them in this order.
            splits = RouteUtils.InitSplitsFromRoute(RouteData).OrderBy(s => s.Distance).ToList();
            foreach (var split in splits)
            {
                splitResults[split] = new RouteSplitResultData { Distance = split.Distance };
            }

            AltitudeChartController.SetData(RouteData, userManager.GetUser().UnitSystem, true, false);
            AltitudeChartController.SetUpdateResolver(updateResolver);
            // Clicking a rider pin on the chart switches the followed rider.
            AltitudeChartController.RiderPinClickedAction = FollowRider;

            // Only a race's server keeps split results.
            if (OnlineRace != null)
            {
                Screen.CreateSplitsResultsView();
            }

            // Without server info no network controller is created and no rider will ever connect.
            SetMultiplayer(settings.MultiplayerServerInfo);
        }

        public override void Close()
        {
            // Handlers are removed before EndClient so no event reaches this screen while it
            // closes; clearing the field makes Update skip the network and a second Close skip
            // this block.
            if (networkController != null)
            {
                networkController.RiderConnected -= OnRiderConnected;
                networkController.RiderDisconnected -= OnRiderDisconnected;
                networkController.SplitDataChanged -= OnSplitDataChanged;
                networkController.ClientConnectionStateChanged -= NetworkController_ConnectionStateChanged;
                networkController.EndClient();
                networkController = null;
            }

            bcp?.EndTrainingSessionState();
            screenAnalytics.Send();
            base.Close();
        }

        public override void ShowMenu()
        {
            var menu = UIRect.Create<SpectatorMenuScreen>();

            menu.VideoButton.Active = RouteData.RouteInfo.HasVideo;
            menu.VideoButtonClicked = () =>
            {
                menu.Close();
                ViewMode = TrainingViewMode.Video;
            };
            menu.MapButton.Active = RouteData.RouteInfo.HasVideo;
            menu.MapButtonClicked = () =>
            {
                menu.Close();
                ViewMode = TrainingViewMode.Map;
            };

            menu.RidersButton.IsOn = Screen.FindRiderView.Active;
            menu.RidersButtonClicked = () =>
            {
                menu.Close();
                Screen.ToggleFindRider();
            };

            // The splits view only exists for a race, so only then does the menu get a splits
            // button.
            if (Screen.SplitsResultsView != null)
            {
                menu.CreateSplitsButton();
                menu.SplitsButton.IsOn = Screen.SplitsResultsView.Active;
                menu.SplitsButtonClicked = () =>
                {
                    menu.Close();
                    Screen.ToggleSplits();
                };
            }

            menu.EndWatchButtonClicked = Close;
            ScreensController.Push(menu);
        }

        /// <summary>
        /// The video, the AR and the map follow this rider from now on; an unknown id changes
        /// nothing.
        /// </summary>
        public void FollowRider(int riderId)
        {
            var rider = updateResolver.GetRider(riderId);
            if (rider == null)
            {
                return;
            }

            if (video != null)
            {
                video.Rider = rider;
                // Undoes FixCameraOnSplit: the video follows the rider again instead of holding
                // the split's frame.
                video.VideoPlayerControl.IsTimeFixed = false;
            }

            if (map != null)
            {
                map.FollowedRider = rider;
                map.ZoomOutMode = false;
            }

            if (Screen.SplitsResultsView != null)
            {
                // The splits view gets the user id on every call, even when the rider is
                // unchanged.
                Screen.SplitsResultsView.FollowedRiderUserId = rider.UserId;
            }

            // The followed-rider panel is refreshed only when the rider actually changes.
            if (rider != followedRider)
            {
                followedRider = rider;
                Screen.ShowFollowedRider(rider, OnlineRace?.IsExternal() ?? false);
            }
        }

        /// <summary>
        /// The answer of the race server comes as its split data.
        /// </summary>
        public void RequestSplitResults(int splitIndex)
        {
            (networkController as NetworkControllerRaceWatch)?.RequestSplitResults((short)splitIndex);
        }

        /// <summary>
        /// The video stays at the split's place, so the riders are seen passing it, until a rider
        /// is followed again.
        /// </summary>
        public void FixCameraOnSplit(int splitIndex)
        {
            // Stored even without video, so ShowSplitsResults still opens at this split;
            // splitIndex indexes the distance-sorted splits and must be in range.
            currentSplitIndex = splitIndex;
            if (video == null)
            {
                return;
            }

            // The split's distance is turned into a frame through the video's sync source, so the
            // held frame is the one filmed at that distance.
            video.VideoPlayerControl.FixedVideoFrame = video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance((float)splits[splitIndex].Distance);
            video.VideoPlayerControl.IsTimeFixed = true;
        }

        public void ShowSplitsResults()
        {
            // -1 is passed as the user id when no rider is followed.
            Screen.SplitsResultsView.SetSplitData(splitResults, currentSplitIndex, riders.Cast<IRouteRider>().ToList(), followedRider?.UserId ?? -1);
        }

        /// <summary>
        /// The riders ahead, first the leader, filtered by the search text.
        /// </summary>
        public List<RiderWrapper> GetRidersList()
        {
            // An empty search keeps every rider; otherwise names match case-insensitively by
            // lowercasing both sides, e.g. ann matches a long name containing Ann.
            var searchText = Screen.FindRiderView.SearchInputField.Text;
            return riders
                .OrderByDescending(r => r.RouteDistance)
                .Select(r => r.ConvertToWrapperClass())
                .Where(r => string.IsNullOrEmpty(searchText) || r.NameLong.ToLower().Contains(searchText.ToLower()))
                .ToList();
        }

        /// <summary>
        /// 1 plus the riders of the filter further on the route.
        /// </summary>
        public int GetRiderRank(int riderId, int userId, GenderFilter genderFilter)
        {
            // An unknown rider id yields 0, which is never a real rank.
            var rider = riders.FirstOrDefault(r => r.Id == riderId);
            if (rider == null)
            {
                return 0;
            }

            // E.g. route distances 5000, 4200, 4200 and 3000: a rider at 4200 gets 1 + 1 = 2, the
            // same as the other rider at 4200, because ties are not counted as ahead.
            return 1 + riders.Count(r => r.RouteDistance > rider.RouteDistance &&
                                         (genderFilter == GenderFilter.All || r.Gender == (genderFilter == GenderFilter.Men ? UserGender.Male : UserGender.Female)));
        }

        protected override void Update()
        {
            base.Update();

            // Ticked every frame; null without server info or after Close.
            networkController?.Update();

            var watchTime = Time.time - startTime;
            foreach (var rider in riders)
            {
                // Each rider's expected data rate depends on who is followed and is set before the
                // rider advances to the current watch time.
                rider.UpdateExpectedDataRate(followedRider);
                rider.Update(watchTime);
            }

            var followedRiderId = followedRider?.Id ?? -1;
            // -1 is passed as the followed id while nobody is followed.
            updateResolver.Update(followedRiderId, -1);
            AltitudeChartController.UpdateChart(followedRiderId, -1);

            if (needsUpdateRidersList)
            {
                Screen.ReloadRidersList(GetRidersList());
                needsUpdateRidersList = false;
            }

            // Nobody to follow once the server has answered (or with no server at all).
            Screen.ShowNoRiderDialog(followedRider == null && (networkController == null || networkController.DataReceived));
            // The video mode buttons appear only in video view with an AR controller whose
            // AR360Version is set.
            Screen.ShowVideoModeButtons = viewMode == TrainingViewMode.Video && arController != null && arController.AR360Version;
        }

        protected override bool AnimateViewModeChange()
        {
            // View mode changes are animated only while a rider is followed.
            return followedRider != null;
        }

        protected override void InitScreenAnalytics()
        {
            screenAnalytics = new TrainingScreenAnalytics("SpectatorScreen");
            screenAnalytics.AR(ArData != null);
        }

        // A spectator has no training of its own: no activity, no moving checker, no ghost, test
        // or segment riders.
        protected override void InitTraining()
        {
        }

        protected override void InitMovingChecker()
        {
        }

        protected override void InitGhostRidersController()
        {
        }

        protected override void InitTestRidersController()
        {
        }

        protected override void InitLiveSegmentsController()
        {
        }

        protected override void OnMovingChanged(bool moving)
        {
        }

        protected override void CreateActivityAndShowDetailScreen()
        {
        }

        private void SetMultiplayer(MultiplayerServerInfo serverInfo)
        {
            if (serverInfo == null)
            {
                // Only a warning shows; networkController stays null, so no rider arrives and
                // Update shows the no-rider dialog at once.
                FlashMessageFactory.Create(I18n.Other.Get("netMultiplayerInitializeFail"), FlashMessageType.Warning, FlashMessageLocation.Bottom, 6).Show();
                return;
            }

            var networkSetting = GetNetworkControllerSettings(serverInfo);
            // A race watch controller when an event is set, which RequestSplitResults needs;
            // otherwise a plain watch controller.
            networkController = OnlineRace != null
                ? new NetworkControllerRaceWatch(OnlineRace, networkSetting, messenger)
                : new NetworkControllerWatch(networkSetting, messenger);
            networkController.RiderConnected += OnRiderConnected;
            networkController.RiderDisconnected += OnRiderDisconnected;
            networkController.SplitDataChanged += OnSplitDataChanged;
            networkController.ClientConnectionStateChanged += NetworkController_ConnectionStateChanged;
        }

        private void OnRiderConnected(NetRider rider)
        {
            // Ids come from this counter, not from the server, and are set before the rider
            // reaches the update resolver, which looks riders up by id.
            rider.Id = ++lastRiderId;
            if (IsMultiLap)
            {
                // A multi-lap rider gets the event's lap count and the route's lap length before
                // it joins the lists.
                rider.SetMultiLap(OnlineRace.Laps, RouteData.RouteInfo.LapLength);
            }

            riders.Add(rider);
            updateResolver.AddRider(rider);
            needsUpdateRidersList = true;

            // The first rider to come is followed.
            if (followedRider == null)
            {
                FollowRider(rider.Id);
            }
        }

        private void OnRiderDisconnected(NetRider rider)
        {
            riders.Remove(rider);
            updateResolver.RemoveRider(rider.Id);
            needsUpdateRidersList = true;

            if (rider != followedRider)
            {
                return;
            }

            // The leader is followed next; with nobody left the no-rider dialog shows.
            followedRider = null;
            // The leader is the remaining rider with the greatest route distance.
            var leader = riders.OrderByDescending(r => r.RouteDistance).FirstOrDefault();
            if (leader != null)
            {
                FollowRider(leader.Id);
            }
        }

        private void OnSplitDataChanged(int splitIndex, List<UserSplitResultData> results)
        {
            // Indices outside the sorted splits are ignored.
            if (splitIndex < 0 || splitIndex >= splits.Count)
            {
                return;
            }

            var split = splits[splitIndex];
            // Results are stored even while the splits view is hidden, so ShowSplitsResults shows
            // them later; an open view also gets the live update below.
            splitResults[split].UserResults = results;
            if (Screen.SplitsResultsView != null && Screen.SplitsResultsView.Active)
            {
                Screen.SplitsResultsView.UpdateSplitData(split, results);
            }
        }
    }
}

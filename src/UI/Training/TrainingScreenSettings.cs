/*
 * Carries the inputs for one training session to the training screen: route, AR data, multiplayer
 * server, and the data specific to races, group rides, time trials, free training, tutorials,
 * spectating and workouts. The constructor is private, so instances come only from the static
 * Create methods. Each method fills the subset its mode needs and leaves the rest at defaults:
 * null references and false flags. SessionId is the only property settable from outside.
 */
using JetBrains.Annotations;
using PeldaRia.AR;
using Sydenor.Backend.Activity;
using Sydenor.Backend.AR;
using Sydenor.Backend.Event;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Workout;
using System.Collections.Generic;
using System;

namespace Sydenor.UI.Training
{
    public class TrainingScreenSettings
    {
        private TrainingScreenSettings()
        {
        }

        /// <summary>
        /// The JetBrains annotations are hints for static analysis only and add no runtime null
        /// check.
        /// </summary>
        [field: NotNull]
        public RouteDetailData Route { get; private set; }

        public ARData ArData { get; private set; }

        [field: NotNull]
        public MultiplayerServerInfo MultiplayerServerInfo { get; private set; }

        [CanBeNull]
        public EventData EventData { get; private set; }

        [CanBeNull]
        public GroupRideData GroupRide { get; private set; }

        public bool RaceMode { get; private set; }

        /// <summary>
        /// Set only by CreateTimeTrial.
        /// </summary>
        public List<Backend.Route.Detail.RouteSplitResultData> SplitResults { get; private set; }
        
        /// <summary>
        /// The initializer gives each instance a fresh id. Factories that take a sessionId
        /// overwrite it, while CreateTutorial and CreateSpectator keep the generated one.
        /// </summary>
        public Guid SessionId { get; set; } = Guid.NewGuid();

        public RouteLiveSegments LiveSegments { get; private set; }

        /// <summary>
        /// Set by CreateTimeTrial and CreateTraining.
        /// </summary>
        public Dictionary<VirtualPartnerData, ActivityApiData> VirtualPartners { get; private set; }

        [CanBeNull]
        public WorkoutData Workout { get; private set; }
        
        /// <summary>
        /// Only CreateTutorial sets this to true.
        /// </summary>
        public bool TutorialMode { get; private set; }
        
        [field: CanBeNull]
        public Sydenor.Backend.TrialChallenge.Model.TrialChallengeTaskData TrialChallengeTask { get; private set; }

        /// <summary>
        /// A race sets RaceMode to true and carries event data and live segments, but no group ride
        /// or virtual partners.
        /// </summary>
        public static TrainingScreenSettings CreateRace(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, EventData race, RouteLiveSegments liveSegments, Guid sessionId)
        {
            return new TrainingScreenSettings
            {
                Route = route,
                ArData = ar,
                MultiplayerServerInfo = serverInfo,
                EventData = race,
                RaceMode = true,
                LiveSegments = liveSegments,
                SessionId = sessionId
            };
        }
        
        /// <summary>
        /// A group ride sets RaceMode to true and carries the ride data, but no event data or live
        /// segments.
        /// </summary>
        public static TrainingScreenSettings CreateGroupRide(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, GroupRideData ride, Guid sessionId)
        {
            return new TrainingScreenSettings
            {
                Route = route,
                ArData = ar,
                MultiplayerServerInfo = serverInfo,
                GroupRide = ride,
                RaceMode = true,
                SessionId = sessionId
            };
        }

        /// <summary>
        /// A time trial sets RaceMode to true and is the only mode carrying split results. It also
        /// takes live segments, virtual partners and a trial challenge task.
        /// </summary>
        public static TrainingScreenSettings CreateTimeTrial(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, List<Backend.Route.Detail.RouteSplitResultData> results, RouteLiveSegments liveSegments, Dictionary<VirtualPartnerData, ActivityApiData> partners, Backend.TrialChallenge.Model.TrialChallengeTaskData trialChallengeTask, Guid sessionId)
        {
            return new TrainingScreenSettings
            {
                Route = route,
                ArData = ar,
                MultiplayerServerInfo = serverInfo,
                RaceMode = true,
                SplitResults = results,
                LiveSegments = liveSegments,
                VirtualPartners = partners,
                TrialChallengeTask = trialChallengeTask,
                SessionId = sessionId
            };
        }

        /// <summary>
        /// Free training takes the same inputs as a time trial except split results, and sets
        /// RaceMode to false.
        /// </summary>
        public static TrainingScreenSettings CreateTraining(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, RouteLiveSegments liveSegments, Dictionary<VirtualPartnerData, ActivityApiData> partners, Backend.TrialChallenge.Model.TrialChallengeTaskData trialChallengeTask, Guid sessionId)
        {
            return new TrainingScreenSettings
            {
                Route = route,
                ArData = ar,
                MultiplayerServerInfo = serverInfo,
                RaceMode = false,
                LiveSegments = liveSegments,
                VirtualPartners = partners,
                TrialChallengeTask = trialChallengeTask,
                SessionId = sessionId
            };
        }

        /// <summary>
        /// Only the route and AR data are given, with TutorialMode set. No server info is set, and
        /// SessionId keeps its generated value.
        /// </summary>
        public static TrainingScreenSettings CreateTutorial(RouteDetailData route, ARData ar)
        {
            return new TrainingScreenSettings
            {
                Route = route,
                ArData = ar,
                RaceMode = false,
                TutorialMode = true
            };
        }

        /// <summary>
        /// A spectator gets event data with RaceMode left false and no session id argument.
        /// </summary>
        public static TrainingScreenSettings CreateSpectator(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, EventData eventData)
        {
            return new TrainingScreenSettings
            {
                Route = route,
                ArData = ar,
                MultiplayerServerInfo = serverInfo,
                EventData = eventData
            };
        }
        
        /// <summary>
        /// A workout carries the workout and a trial challenge task. RaceMode stays false, and no
        /// server info is set.
        /// </summary>
        public static TrainingScreenSettings CreateWorkout(WorkoutData workout, RouteDetailData route, ARData ar, Backend.TrialChallenge.Model.TrialChallengeTaskData trialChallengeTask, Guid sessionId)
        {
            return new TrainingScreenSettings
            {
                Workout = workout,
                Route = route,
                ArData = ar,
                TrialChallengeTask = trialChallengeTask,
                SessionId = sessionId
            };
        }
    }
}

/*
 * Creates each kind of training, keeps the live ones in a list and reacts to their state changes.
 * Each Create method builds rider settings from the current user, wraps them in the matching rider
 * and training type, and registers the training. Registration subscribes the manager to the
 * training's StateChanged event. On each state change the app state provider is updated. A
 * finished training is removed and unsubscribed, optionally sent through TgManager, and has its
 * career session saved or deleted once its saved activity resolves. After every change, at most
 * one training may be in progress, or an exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Workout;
using AiUnity.NLog.Core;
using Sydenor.Backend.Career;
using Sydenor.Backend.Activity;

namespace Sydenor.Backend.Training
{
    public class TrainingManager
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly IUserManager userManager;
        private readonly List<ITraining> trainings;
        private readonly DeviceSetManager deviceSetManager;
        private readonly CareerManager careerManager;
        private readonly TgManager tgManager;
        private readonly IBuildConfig buildConfig;
        private readonly ISignalRAppStateProvider appStateProvider;

        /// <summary>
        /// Services are resolved once from the Caliburn.Micro IoC container, so they must be
        /// registered before the manager is built.
        /// </summary>
        public TrainingManager()
        {
            userManager = IoC.Get<IUserManager>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            trainings = new List<ITraining>();
            careerManager = IoC.Get<CareerManager>();
            tgManager = IoC.Get<TgManager>();
            buildConfig = IoC.Get<IBuildConfig>();
            appStateProvider = IoC.Get<ISignalRAppStateProvider>();
        }

        public IReadOnlyList<ITraining> Trainings => trainings;

        public WarmupTraining CreateWarmUpTraining(SportProfile sport, BikeType bike, string name, Guid sessionId)
        {
            var result = new WarmupTraining(
                new FreeRideRider(CreateRiderSettings<RealRiderSettings>(sport, bike)),
                sessionId,
                name);
            AddTraining(result);
            return result;
        }

        public CooldownTraining CreateCoolDownTraining(SportProfile sport, BikeType bike, string name, Guid sessionId)
        {
            var result = new CooldownTraining(
                new FreeRideRider(CreateRiderSettings<RealRiderSettings>(sport, bike)),
                sessionId,
                name);
            AddTraining(result);
            return result;
        }

        public RouteTraining CreateRouteTraining(RouteDetailData route, SportProfile sport, BikeType bike, bool race, Guid sessionId)
        {
            var result = new RouteTraining(
                new RouteRider(CreateRiderSettings<BaseRouteRiderSettings>(sport, bike, route)),
                sessionId,
                route,
                race);
            AddTraining(result);
            return result;
        }

        public RaceTraining CreateOnlineRaceTraining(RouteDetailData route, EventData eventData, SportProfile sport, BikeType bike,
            Guid sessionId)
        {
            // The extra action runs after Route is set, so it can rely on the route; here it
            // forces the event's jersey.
            var settings = CreateRiderSettings<BaseRouteRiderSettings>(sport, bike, route,
                riderSettings => riderSettings.ForceJerseyId = eventData.ForceJerseyId);

            var result = new RaceTraining(new RouteRider(settings), sessionId, route, eventData);
            AddTraining(result);
            return result;
        }

        public GroupRideTraining CreateGroupRiderTraining(RouteDetailData route, GroupRideData eventData, BikeType bike,
            Guid sessionId)
        {
            // Group rides always use the cycling profile, so they always request an FTP estimator
            // and a career session.
            var settings = CreateRiderSettings<BaseRouteRiderSettings>(SportProfile.Cycling, bike, route,
                riderSettings => riderSettings.ForceJerseyId = eventData.ForceJerseyId);

            var result = new GroupRideTraining(new RouteRider(settings), sessionId, route, eventData);
            AddTraining(result);
            return result;
        }

        public WorkoutTraining CreateWorkoutTraining(WorkoutData workout, RouteDetailData route, SportProfile sport, BikeType bike, Guid sessionId)
        {
            var settings = CreateRiderSettings<WorkoutRiderSettings>(sport, bike, route, s => s.WorkoutData = workout);
            // Passes the workout training a selector for each setting's PrimaryValue.
            var result = new WorkoutTraining(new WorkoutRider(settings), route, sessionId, s => s.PrimaryValue);
            AddTraining(result);
            return result;
        }

        /// <summary>
        /// Returns the first training of type T, in creation order, that passes match, or default
        /// (null for reference types) when none does.
        /// </summary>
        public T GetTraining<T>(Predicate<T> match = null) where T : ITraining
        {
            foreach (var training in trainings)
            {
                if (training is T tr && (match == null || match(tr)))
                    return tr;
            }

            return default;
        }
        
        public List<T> GetTrainings<T>(Predicate<T> match = null) where T : ITraining
        {
            var result = new List<T>();
            
            foreach (var training in trainings)
            {
                if (training is T tr && (match == null || match(tr)))
                    result.Add(tr);
            }

            return result;
        }

        public void ClearAllTrainings()
        {
            // Iterates from the end so that removals during Finish do not shift entries not yet
            // visited. OnTrainingStateChanged removes finished trainings this way.
            for (var i = trainings.Count; i > 0; i--)
                trainings[i - 1].Finish();
        }

        private void AddTraining(ITraining training)
        {
            training.StateChanged += OnTrainingStateChanged;
            trainings.Add(training);
        }

        private bool RemoveTraining(ITraining training)
        {
            var result = trainings.Remove(training);

            // Unsubscribes only when the training was actually in the list, so removing it twice
            // does nothing.
            if (result)
                training.StateChanged -= OnTrainingStateChanged;

            return result;
        }

        private void OnTrainingStateChanged(ITraining training)
        {
            // The app state provider sees every change, including the final finished state, before
            // the training is removed.
            appStateProvider.SetTrainingSessionState(training);

            if (training.IsFinished)
            {
                RemoveTraining(training);

                // Only Lorvavo builds send the new-style activity through TgManager, and the send
                // is not awaited.
                if (buildConfig.IsLorvavoApp)
                {
                    tgManager.SendTgActivityAsync(training.CreateActivityNew());
                }

                // The continuation is posted to the synchronization context current at this point,
                // so one must exist. A null saved activity discards the career session; otherwise
                // the session is saved only when activity import is allowed.
                training.GetSavedActivity().ContinueWith(t =>
                {
                    if (t.Result == null) 
                        careerManager.DeleteSession(training.CareerSession);
                    else if (training.AllowActivityImport)
                        careerManager.SaveSession(training.CareerSession);
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }

            CheckRunningTrainingsCount();
        }

        private void CheckRunningTrainingsCount()
        {
            // Runs after every state change, including finishes. Once two trainings report
            // InProgress, the next state change of either throws.
            if (trainings.Count(t => t.InProgress) <= 1)
                return;

            log.Error("More than one running training.");
            throw new Exception("More than one running training.");
        }
        
        private T CreateRiderSettings<T>(SportProfile sport, BikeType bike, Action<T> setUpAction = null) where T : RealRiderSettings, new()
        {
            var user = userManager.GetUser();

            // The FTP estimator and career session exist only for cycling. The estimator is also
            // null when the user's gender is neither Male nor Female. The optional action runs
            // last and can overwrite any of these values.
            var result = new T
            {
                Sport = sport,
                BikeType = bike,
                Weight = user.Weight,
                UserData = user,
                DeviceSetManager = deviceSetManager,
                FtpEstimator = sport == SportProfile.Cycling ? FtpEstimator.CreateDefaultEstimator(user.Gender) : null,
                CareerTrainingSession = sport == SportProfile.Cycling ? careerManager.CreateSession() : null
            };

            setUpAction?.Invoke(result);

            return result;
        }
        
        private T CreateRiderSettings<T>(SportProfile sport, BikeType bike, RouteDetailData route, Action<T> setUpAction = null) where T : BaseRouteRiderSettings, new()
        {
            // Sets Route through the base overload's action and only then applies the caller's
            // action, so callers see a populated Route.
            var result = CreateRiderSettings<T>(sport, bike,
                s =>
                {
                    s.Route = RouteUtils.TrajectoryForRoute(route);
                });
            
            setUpAction?.Invoke(result);
            
            return result;
        }
    }
}

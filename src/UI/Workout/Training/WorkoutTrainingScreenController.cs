/*
 * Runs a workout ride. It creates a WorkoutTraining from the screen settings and watches the main
 * rider with a MovingChecker. Each frame it advances the training, pushes time, power, progress
 * and interval to the screen, and ends the ride when the workout time reaches the summed interval
 * durations or when the rider has been inactive too long. Ghost riders and live segments are left
 * out by empty overrides. Close tears the training down in a fixed order and then opens the
 * activity detail screen with the ride's data.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Workout;
using Sydenor.UI.Activity;
using Sydenor.UI.Menu;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Menu;
using Sydenor.UI.Training.TestRiders;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.FlashMessage;
using PeldaRia.UI;
using UnityEngine;
using ActivityDetailScreenBase = Sydenor.UI.Workout.Activity.ActivityDetailScreenBase;
using ActivityDetailScreenDesktop = Sydenor.UI.Workout.Activity.ActivityDetailScreenDesktop;

namespace Sydenor.UI.Workout.Training
{
    /// <summary>
    /// Rides a workout along its route: the WorkoutTraining gives each interval's target power to
    /// the trainer as the workout time goes on; the screen follows the time, the interval and the
    /// power. At the workout's end, or when the rider ends it, the post-workout summary opens.
    /// </summary>
    public class WorkoutTrainingScreenController : BaseTrainingScreenController
    {
        private DeviceSetManager deviceSetManager;
        /// <summary>
        /// Set once in Initialize; Update compares the workout time against it to end the ride, and
        /// UpdateScreen divides by it for progress.
        /// </summary>
        private double workoutDuration;

        private WorkoutTrainingScreenBase Screen => screen as WorkoutTrainingScreenBase;
        private WorkoutTraining Training => training as WorkoutTraining;
        /// <summary>
        /// Falls back to Road when no bike device set is chosen.
        /// </summary>
        private BikeType SelectedBikeType => deviceSetManager.BikeDeviceSet?.BikeType ?? BikeType.Road;

        public bool TrainingRunning => training != null && training.IsRunning;

        protected override bool AllowsSydenorPointsUpdate => true;

        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName("workout_training");
            deviceSetManager = IoC.Get<DeviceSetManager>();
        }

        protected override void Start()
        {
            base.Start();

            // The training starts here only when the moving checker is already active.
            if (movingChecker.IsActive)
            {
                StartTraining();
            }
        }

        public override void Initialize(TrainingScreenSettings settings)
        {
            base.Initialize(settings);

            // The intervals make the whole workout, cool-down included; a workout without them
            // lasts its Duration.
            workoutDuration = settings.Workout.Intervals?.Sum(interval => (double)interval.Duration) ?? settings.Workout.Duration;
            Screen.SetWorkout(settings.Workout);
            playbackHelper = new TrainingPlaybackHelper(video, arController);
        }

        protected override void InitScreenAnalytics()
        {
            screenAnalytics = new TrainingScreenAnalytics("WorkoutTrainingScreen");
            screenAnalytics.AR(ArData != null);
        }

        protected override void InitTraining()
        {
            training = trainingManager.CreateWorkoutTraining(settings.Workout, RouteData, SelectedSportProfile,
                SelectedBikeType, settings.SessionId);
            updateResolver.AddRider(Training.MainRider);
        }

        protected override void InitMovingChecker()
        {
            movingChecker = new MovingChecker(Training.MainRider, deviceSetManager, TimeSpan.FromSeconds(1))
            {
                ActivityChangedAction = OnMovingChanged
            };
        }

        protected override void InitGhostRidersController()
        {
            // A workout is ridden without ghost riders.
        }

        protected override void InitTestRidersController()
        {
            // Test riders exist only when globally allowed and the sport profile is cycling.
            if (!BaseTestRidersController.TestRidersAllowed || SelectedSportProfile != SportProfile.Cycling)
                return;

            testRidersController = new WorkoutTestRidersController(training, userSettings);
        }

        protected override void InitLiveSegmentsController()
        {
            // Workout settings carry no live segments.
        }

        protected override void DoStartTraining()
        {
            // If the start fails, nothing else happens: no career session, metadata or playback
            // resume.
            if (!training.Start())
            {
                return;
            }

            AddCareerSession(training);
            loggingManager.SetUserMetadata("training", "YES");
            // Cancels a pending TryAutoStartTraining invoke so the training is not started a
            // second time.
            CancelInvoke(nameof(TryAutoStartTraining));
            playbackHelper?.Resume();
        }

        protected override void DoPauseTraining()
        {
            base.DoPauseTraining();

            // The paused dialog is shown only if the base call actually left the training paused.
            if (training.IsPaused)
            {
                Screen.ShowTrainingPausedDialog();
            }
        }

        protected override void DoResumeTraining()
        {
            Screen.HideTrainingPausedDialog();
        }

        protected override void OnMovingChanged(bool isMoving)
        {
            // Moving resumes a paused training only when autoResume is on; any movement clears
            // autoPaused.
            if (training != null && training.IsPaused && isMoving && autoResume)
            {
                ResumeTraining();
            }

            if (isMoving)
                autoPaused = false;
        }

        public void PauseOrResume()
        {
            if (training.IsPaused)
            {
                ResumeTraining();
            }
            else if (training.IsRunning)
            {
                PauseTraining();
            }
        }

        public void EndRide()
        {
            // A running ride asks for confirmation first; a paused or not yet running ride ends at
            // once.
            if (training.IsRunning)
            {
                Screen.ShowEndTrainingConfirmationDialog();
            }
            else
            {
                FinishTraining();
                Close();
            }
        }

        public override void ShowMenu()
        {
            Sydenor.UI.Training.Menu.MenuScreen menu = UIScreen.CreateScreen<Sydenor.UI.Training.Menu.MenuScreen, MenuScreenDesktop, MenuScreenMobile, MenuScreenDesktop>();
            ScreensController.Push(menu);
        }

        protected override void Update()
        {
            base.Update();

            if (training == null || training.IsFinished)
                return;

            // Long inactivity ends the ride as an automatic stop, before the training is advanced
            // in this frame.
            if (movingChecker.IsLongInactive)
            {
                screenAnalytics.AutoStop(true);
                FinishTraining();
                Close();
                return;
            }

            Training.Update();
            updateResolver.Update(Training.MainRider.Id, -1);
            CheckAndPerformAutoPause();
            UpdateScreen();

            // Only a running training ends here; for an 1800-second workout, the first frame with
            // WorkoutTime 1800 or more finishes and closes it.
            if (Training.IsRunning && Training.WorkoutTime >= workoutDuration)
            {
                FinishTraining();
                Close();
            }
        }

        public override void Close()
        {
            log.Info("Closing workout training screen");

            // As on the route screen: the screen closes, the training's analytics are taken, then
            // the summary is built from the finished training, which it keeps for Save/Discard,
            // and the training is disposed last.
            base.Close();
            loggingManager.SetUserMetadata("training", "NO");
            trainingAnalytics.SetTrainingData(Training, Time.frameCount);
            EndFrameRateMonitoring(settings.SessionId);
            trialChallengeManager.FinishChallengeTaskActivity(Training, settings.SessionId);
            trainingManager.ClearAllTrainings();

            CreateActivityAndShowDetailScreen();
            Training.Dispose();

            screenAnalytics.Send();
        }

        protected override void CreateActivityAndShowDetailScreen()
        {
            IActivityData activityData;
            if (!ShouldCreateNewActivityData)
            {
                // The old or new activity format is chosen by ShouldCreateNewActivityData; the out
                // values are not used.
                activityData = CreateActivityOld(out _);
            }
            else
            {
                activityData = CreateActivityNew(out _);
            }

            // Too short a ride gives no activity and no summary. Otherwise the summary reports
            // the training analytics when the rider saves or discards.
            if (activityData == null)
            {
                trainingAnalytics.Send(false);
                bcp?.EndTrainingSessionState();
                return;
            }

            // The view-model adapter is picked by the concrete type; any result other than
            // ActivityData is cast to ActivityDataNew.
            var activity = activityData is ActivityData activityOld
                ? (IActivityDataViewModel)new ActivityDataToIActivityDataViewModelAdapter(activityOld)
                : new ActivityDataNewToIActivityDataViewModelAdapter((ActivityDataNew)activityData);

            var activityScreen = UIScreen.CreateScreen<ActivityDetailScreenBase, ActivityDetailScreenDesktop,
                ActivityDetailScreenBase, ActivityDetailScreenDesktop>();
            try
            {
                activityScreen.Controller.SetActivityData(Training, activity, CreateEffortPlotData(), trainingAnalytics);
                activityScreen.Controller.SetSydenorPoints(RoundedSydenorPointsPedalling, RoundedSydenorPointsAchievements);
                ScreensController.Push(activityScreen);
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to show activity detail, SetActivityData failed");
                bcp?.EndTrainingSessionState();
                WorkoutFlashMessageFactory.CreateError(I18n.Dashboard.Get("startTrainingFailedUnknownReasonErrorMessage")).Show();
            }
        }

        private void UpdateScreen()
        {
            var time = Training.WorkoutTime;
            Screen.SetTrainingTime(time);
            Screen.SetPower(Training.MainRider.GetCurrentValue(SydenorAttribute.Power));
            // Time 900 of 1800 gives 0.5; a zero duration gives 0 so that nothing is divided by
            // zero.
            Screen.SetProgress(workoutDuration > 0 ? (float)(time / workoutDuration) : 0f);

            var interval = Training.CurrentInterval;
            if (interval == null)
                return;

            // The interval ends where the durations up to and including it add up.
            double end = 0;
            // For intervals of 300, 1200 and 300 seconds with the second one current, end is 1500,
            // so at time 700 the label shows 800 seconds left. An interval not found in the list
            // leaves end at the total.
            foreach (var item in Training.Workout.Intervals)
            {
                end += item.Duration;
                if (item == interval)
                    break;
            }

            Screen.SetInterval(GetTargetPower(), Math.Max(0, end - time));
        }

        /// <summary>
        /// The interval's target in watts, as the training gives it to the trainer.
        /// </summary>
        private double GetTargetPower()
        {
            var rider = Training.MainRider;
            switch (Training.Workout.Type)
            {
                case WorkoutType.PowerWeight:
                    // PowerWeight targets are per kilogram, so 3 at 70 kg gives 210 W; FTP targets
                    // are percentages, so 90 with an FTP of 250 gives 225 W.
                    return rider.TargetValue * rider.Weight;
                case WorkoutType.FTP:
                    return rider.TargetValue / 100 * rider.Ftp;
                default:
                    return rider.TargetValue;
            }
        }

        /// <summary>
        /// The power ridden, one value a second, in the unit of the workout's targets.
        /// </summary>
        private WorkoutEffortPlotData CreateEffortPlotData()
        {
            var data = new WorkoutEffortPlotData();
            var rider = Training.MainRider;
            if (rider.PowerBuffer == null)
                return data;

            foreach (var power in rider.PowerBuffer.Samples)
            {
                // Missing samples (NaN) count as 0 W. The others are turned back into the target's
                // unit: 210 W at 70 kg gives 3, and 225 W with an FTP of 250 gives 90.
                var watts = double.IsNaN(power) ? 0 : power;
                switch (Training.Workout.Type)
                {
                    case WorkoutType.PowerWeight:
                        data.Values.Add((float)(watts / rider.Weight));
                        break;
                    case WorkoutType.FTP:
                        data.Values.Add((float)(watts / rider.Ftp * 100));
                        break;
                    default:
                        data.Values.Add((float)watts);
                        break;
                }
            }

            return data;
        }
    }
}

/*
 * Carries out what the post-workout screen asks for: saving or discarding the finished activity,
 * writing a new FTP, and passing display data on to the screen. SetActivityData must run before
 * the save, discard and FTP members, because they read the training, activity and analytics stored
 * there. Save and discard fetch the saved activity from the training and route it to whichever
 * activity manager matches its type. They then save or delete the career session and send
 * analytics with true or false. A CompApp CloseSummary message does the same save or discard and
 * then closes the screen.
 */
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Career;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.User;
using Sydenor.UI.Activity;
using Sydenor.UI.Workout.Chart;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Workout.Activity
{
    public class ActivityDetailScreenController : ScreenController, IHandle<CompAppActionMessage<CompAppCloseSummaryData>>
    {
        private ActivityDetailScreenBase screen;
        private WorkoutTraining training;
        private IActivityDataViewModel activity;
        
        private IUserManager userManager;
        private CareerManager careerManager;
        private ITrainingAnalytics trainingAnalytics;
        private IActivityManager activityManager;
        private ActivityManagerNew activityManagerNew;
        private ISignalRAppStateProvider signalRAppStateProvider;
        
        /// <summary>
        /// Reads through to the stored activity, so it is only usable after SetActivityData.
        /// </summary>
        public ActivityFtpTestResult ActivityFtpTestResult => activity.FtpTestResult;

        // ----------------------------------------------------
        // LIFECYCLE
        // ----------------------------------------------------
        
        protected override void Awake()
        {
            base.Awake();
            
            screen = GetComponent<ActivityDetailScreenBase>();
            userManager = IoC.Get<IUserManager>();
            careerManager = IoC.Get<CareerManager>();
            activityManager = IoC.Get<IActivityManager>();
            activityManagerNew = IoC.Get<ActivityManagerNew>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
        }

        // ----------------------------------------------------
        // DESTROY
        // ----------------------------------------------------

        public override void OnClose()
        {
            // Ends the SignalR training-session state before the base close logic runs.
            signalRAppStateProvider.EndTrainingSessionState();
            
            base.OnClose();
        }

        // ----------------------------------------------------
        // DATA STORING
        // ----------------------------------------------------
        
        public async void SaveWorkout()
        {
            // Callers get control back at this await, before the save has finished; a null saved
            // activity ends the method without touching the career session or the analytics.
            var activityData = await training.GetSavedActivity();
            if (activityData == null)
                return;

            SaveInternal(activityData);
            careerManager.SaveSession(training.CareerSession);

            trainingAnalytics.Send(true);
        }

        /// <summary>
        /// Tries the older manager with ActivityData first, then the newer one with
        /// ActivityDataNew. If neither pairing applies, for example when both managers are null or
        /// the data is of another type, it throws NullReferenceException.
        /// </summary>
        private void SaveInternal(IActivityData activityData)
        {
            if (activityManager != null)
            {
                if (activityData is ActivityData v1)
                {
                    activityManager.StartImport(v1);
                    return;
                }
            }

            if (activityManagerNew != null)
            {
                if (activityData is ActivityDataNew v2)
                {
                    // The upload is given CancellationToken.None, so nothing here can cancel it.
                    activityManagerNew.UploadActivity(v2, CancellationToken.None);
                    return;
                }
            }

            throw new System.NullReferenceException("No activity manager specified!");
        }

        public async void DiscardWorkout()
        {
            var activityData = await training.GetSavedActivity();
            if (activityData == null)
                return;

            DiscardInternal(activityData);
            careerManager.DeleteSession(training.CareerSession);

            trainingAnalytics.Send(false);
        }

        /// <summary>
        /// Uses the same type dispatch as SaveInternal but deletes instead of importing or
        /// uploading, and throws the same exception when no pairing applies.
        /// </summary>
        private void DiscardInternal(IActivityData activityData)
        {
            if (activityManager != null)
            {
                if (activityData is ActivityData v1)
                {
                    activityManager.DeleteActivity(v1);
                    return;
                }
            }

            if (activityManagerNew != null)
            {
                if (activityData is ActivityDataNew v2)
                {
                    activityManagerNew.Delete(v2);
                    return;
                }
            }

            throw new System.NullReferenceException("No activity manager specified!");
        }
        
        /// <summary>
        /// Called from the update-FTP dialog, which the screen only opens after a successful test;
        /// it saves the user with FTP set to the test's new value.
        /// </summary>
        public void UpdateFtp()
        {
            userManager.Save(u =>
            {
                u.Ftp = activity.FtpTestResult.NewValue;
            });
        }

        // ----------------------------------------------------
        // PUBLIC SET
        // ----------------------------------------------------
        
        public void SetActivityData(WorkoutTraining training, IActivityDataViewModel activity, WorkoutEffortPlotData effortData, ITrainingAnalytics trainingAnalytics)
        {
            // Stores what save, discard and UpdateFtp rely on, then names the screen after the
            // workout and fills it.
            this.training = training;
            this.activity = activity;
            this.trainingAnalytics = trainingAnalytics;

            screen.DisplayName = training.Workout.Name;
            screen.Set(training.MainRider, activity, training.Workout, effortData);
        }
        
        public void SetSydenorPoints(int ridePoints, int bonusPoints)
        {
            screen.SetSydenorPoints(ridePoints, bonusPoints);
        }
        
        #region SignalR

        private AppTrainingSessionSummaryData signalRActivityData = new();

        void IHandle<CompAppActionMessage<CompAppCloseSummaryData>>.Handle(CompAppActionMessage<CompAppCloseSummaryData> message)
        {
            // Only CloseSummary actions are handled; the Save flag chooses save or discard, and
            // the screen closes right after without waiting for either to finish.
            if (message.Action != CompAppIncomingActionType.CloseSummary)
                return;

            if (message.Data.Save)
            {
                SaveWorkout();
            }
            else
            {
                DiscardWorkout();
            }

            screen.Close();
        }

        #endregion
    }
}

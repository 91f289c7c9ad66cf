/*
 * Holds the app state shared over SignalR and lets training code push changes into it. Callers
 * change state through the Set, Start/End and Update methods. Listeners learn of changes through
 * AppStateChanged and RideDataChanged, and AppState exposes the current snapshot.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Training;
namespace Sydenor.Backend.Network.SignalR.AppState
{
    public interface ISignalRAppStateProvider
    {
        AppStateData AppState { get; }
        string DeviceName { get; }

        event EventHandler<AppStateEventArgs> AppStateChanged;
        event EventHandler<RideDataEventArgs> RideDataChanged;

        void SetCountdown(float timeToStart);
        
        void EndTrainingSessionState();
        /// <summary>
        /// Takes the prepare settings a session starts with; EndTrainingSessionState is its
        /// counterpart.
        /// </summary>
        void StartTrainingSessionState(TrainingPrepareSettingsData trainingPrepareSettings);

        public void SetTrainingSessionState(ITraining training);
        public void SetTrainingSessionTrainingState(TrainingState state);
        public void SetTrainingSessionDialog(AppTrainingSessionData.DialogType type);
        public void SetTrainingSessionPhase(AppTrainingSessionPhaseType phase);
        public void SetTrainingSessionSummary(AppTrainingSessionSummaryData summaryData);
        
        /// <summary>
        /// Ride data arrives in two forms: the whole training, or a main rider together with every
        /// rider in the set.
        /// </summary>
        public void UpdateTrainingRideData(ITraining training);
        public void UpdateTrainingRideData(IRouteRider mainRider, IEnumerable<IRouteRider> allRiders);

        public void SetVideoControlModeState(VideoControlMode videoControlMode);
        public void SetGuiState(bool guiVisible);

    }
}

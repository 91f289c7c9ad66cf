/*
 * Wraps an ActivityDataNew so it can be shown through IActivityDataViewModel, forwarding every
 * property straight to the wrapped activity except FtpTestResult.
 */
using System;
using Sydenor.Backend.Activity;

namespace Sydenor.UI.Activity {
    public class ActivityDataNewToIActivityDataViewModelAdapter : IActivityDataViewModel {
        private readonly ActivityDataNew activity;
        public ActivityDataNewToIActivityDataViewModelAdapter(ActivityDataNew activity) {
            this.activity = activity;
        }
        
        public IActivityData ActivityData => activity;

        public ActivitySendState SendState => activity.SendState;
        public string ServerId => activity.ServerId;
        public Guid LocalId => activity.LocalId;
        public string Title => activity.Title;
        public string SportType => activity.SportType;
        /// <summary>
        /// Stored on the adapter itself rather than read from the activity, so it starts unset and
        /// keeps whatever a caller assigns.
        /// </summary>
        public ActivityFtpTestResult FtpTestResult { get; set; }
        public int? RouteId => activity.RouteId;
        public DateTime StartTimeUtc => activity.StartTimeUtc;
        public double ElapsedTimeInSeconds => activity.ElapsedTimeInSeconds;
        public double MovingTimeInSeconds => activity.MovingTimeInSeconds;
        public double TraveledDistanceInMetres => activity.TraveledDistanceInMetres;
    }
}

/*
 * Presents an ActivityData through IActivityDataViewModel by translating its fields into the
 * view-model shape. The import state becomes a send state, the numeric ids become a string and a
 * Guid, and the sport id becomes a sport name. A zero route id becomes null, and moving time is
 * derived from the pauses.
 */
using System;
using System.Globalization;
using System.Linq;
using Sydenor.Backend.Activity;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;

namespace Sydenor.UI.Activity {
    public class ActivityDataToIActivityDataViewModelAdapter : IActivityDataViewModel {
        private readonly ActivityData activity;
        
        public ActivityDataToIActivityDataViewModelAdapter(ActivityData activity) {
            this.activity = activity;
        }
        
        public IActivityData ActivityData => activity;

        public ActivitySendState SendState {
            get {
                ActivitySendState state ;
                // A null Import makes the switch value null, which matches no case and falls to
                // default, so such activities report None.
                switch (activity.Import?.State) {
                    
                    case ActivityImportState.Error:
                        state = ActivitySendState.Error;
                        break;
                    
                    case ActivityImportState.None:
                        state = ActivitySendState.None;
                        break;
                    
                    case ActivityImportState.Success:
                        state = ActivitySendState.Success;
                        break;
                    
                    case ActivityImportState.Importing:
                        state = ActivitySendState.Sending;
                        break;
                    
                    default:
                        state = ActivitySendState.None;
                        break;
                }

                return state;
            }
        }
        /// <summary>
        /// Invariant culture keeps the id string free of locale-specific formatting.
        /// </summary>
        public string ServerId => activity.Id.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// The local id is stored as a long and converted to a Guid on each read.
        /// </summary>
        public Guid LocalId => GuidExtension.FromLong(activity.LocalId);
        public string Title => activity.Name;

        /// <summary>
        /// Only ErgoRunning maps to running; every other sport id is reported as cycling.
        /// </summary>
        public string SportType => activity.SportId == ActivitySportId.ErgoRunning
            ? SportProfileExtension.ConvertToString(SportProfile.Running)
            : SportProfileExtension.ConvertToString(SportProfile.Cycling);

        /// <summary>
        /// Zero is treated as "no route" and exposed as null.
        /// </summary>
        public int? RouteId => activity.RouteId != 0 ? activity.RouteId : (int?)null;
        public DateTime StartTimeUtc => activity.StartTimeUtc;
        public double ElapsedTimeInSeconds => activity.TotalTime;
        /// <summary>
        /// For example, a TotalTime of 3600 with pauses of 300 and 120 gives 3600 - 420 = 3180
        /// seconds.
        /// </summary>
        public double MovingTimeInSeconds =>
            activity.TotalTime - activity.Pauses.Sum(p => p.Duration);
        public double TraveledDistanceInMetres => activity.Distance;
        public ActivityFtpTestResult FtpTestResult => activity.FtpTestResult;
    }
}

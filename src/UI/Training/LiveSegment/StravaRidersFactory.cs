/*
 * Builds pacing StravaRider instances for a live segment from the main rider's current state. Each
 * Create method fills shared settings from the main rider, sets its own jersey and attaches the
 * segment effort of the matching type. It returns null when the main rider or segment is null, or
 * when that effort is missing, so callers must check each result.
 */
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;

namespace Sydenor.UI.Training.LiveSegment
{
    /// <summary>
    /// Provides instances of <see cref="StravaRider"/>
    /// </summary>
    public class StravaRidersFactory
    {
        #region Constants
        /// <summary>
        /// These jersey ids tell the KOM, QOM and PR riders apart; each create method sets exactly
        /// one of them.
        /// </summary>
        private const int KomJerseyId = 218;
        private const int QomJerseyId = 219;
        private const int PrJerseyId = 220;
        #endregion

        #region Public methods

        /// <summary>
        /// spawnDistance is measured backwards from the main rider's current lap distance.
        /// </summary>
        public static StravaRider CreateKom(RouteRider realRider, TrainingLiveSegment segment, double spawnDistance)
        {
            if (realRider == null || segment == null)
                return null;

            // Example: a main rider at 500 m with spawnDistance 30 gives SpawnDistance 470 and
            // RealRiderDistanceGap 30.
            var settings = CreateSettings(realRider, segment, spawnDistance);
            settings.JerseyId = KomJerseyId;

            // King has the time
            settings.Effort = segment.Data.Efforts.Find(e => e.Type == EffortType.Kom);
            // A segment without a KOM effort yields no rider at all, and the settings built above
            // are discarded.
            if (settings.Effort == null)
                return null;

            var rider = new StravaRider(settings, 3, 0.5);
            return rider;
        }

        /// <summary>
        /// Mirrors CreateKom except for the jersey and the effort type it looks up.
        /// </summary>
        public static StravaRider CreateQom(RouteRider realRider, TrainingLiveSegment segment, double spawnDistance)
        {
            if (realRider == null || segment == null)
                return null;

            var settings = CreateSettings(realRider, segment, spawnDistance);
            settings.JerseyId = QomJerseyId;

            // Queen has the time
            settings.Effort = segment.Data.Efforts.Find(e => e.Type == EffortType.Qom);
            if (settings.Effort == null)
                return null;

            var rider = new StravaRider(settings, 3, 0.5);
            return rider;
        }

        public static StravaRider CreatePr(RouteRider realRider, TrainingLiveSegment segment, double spawnDistance)
        {
            if (realRider == null || segment == null)
                return null;

            var settings = CreateSettings(realRider, segment, spawnDistance);
            settings.JerseyId = PrJerseyId;

            // Find returns the first effort of the PR type, so any later PR entries are ignored.
            settings.Effort = segment.Data.Efforts.Find(e => e.Type == EffortType.Pr);
            if (settings.Effort == null)
                return null;

            var rider = new StravaRider(settings, 3, 0.5);
            return rider;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Creates and fills shared main rider data into a new instance of <see cref="StravaRiderSettings"/>
        /// </summary>
        private static StravaRiderSettings CreateSettings(RouteRider realRider, TrainingLiveSegment segment, double spawnDistance) =>
            new StravaRiderSettings
            {
                Sport = realRider.Sport,
                Weight = realRider.Weight,
                BikeType = realRider.BikeType,
                Route = realRider.Route,
                Segment = segment,
                RealRiderDistanceGap = spawnDistance,
                SpawnDistance = realRider.LapDistance - spawnDistance,
                Gender = realRider.Gender,
                SkinColor = realRider.SkinColor,
                UserColor = Colors.Strava
            };
        #endregion
    }
}

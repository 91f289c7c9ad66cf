/*
 * Lets callers read and write the settings kept separately for cycling and running by passing a
 * SportProfile instead of picking the field. Every switch accepts only Cycling and Running. Any
 * other profile throws ArgumentOutOfRangeException, unlike the LastSelectedRouteFilters indexer,
 * which falls back to a new filter.
 */
using System;

namespace Sydenor.Backend.User.Settings
{
    public static class UserSettingsDataExtension
    {
        public static int GetSelectedRouteId(this UserSettingsData thiz, SportProfile sportProfile)
        {
            switch (sportProfile)
            {
                case SportProfile.Cycling:
                    return thiz.SelectedRouteId;
                case SportProfile.Running:
                    return thiz.SelectedRouteIdRunning;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sportProfile));
            }
        }

        /// <summary>
        /// Writes only the field for the given profile; the other profile's route ID is left
        /// untouched.
        /// </summary>
        public static void SetSelectedRouteId(this UserSettingsData thiz, int routeId, SportProfile sportProfile)
        {
            switch (sportProfile)
            {
                case SportProfile.Cycling:
                    thiz.SelectedRouteId = routeId;
                    break;
                case SportProfile.Running:
                    thiz.SelectedRouteIdRunning = routeId;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sportProfile));
            }
        }

        /// <summary>
        /// Returns the stored value as it is; it is not checked against the allowed distance table.
        /// </summary>
        public static double GetOvertakingDistance(this UserSettingsData thiz, SportProfile sportProfile)
        {
            switch (sportProfile)
            {
                case SportProfile.Cycling:
                    return thiz.OvertakingDistance;
                case SportProfile.Running:
                    return thiz.OvertakingDistanceRunning;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sportProfile));
            }
        }

        public static void SetOvertakingDistance(this UserSettingsData thiz, double distance, SportProfile sportProfile)
        {
            switch (sportProfile)
            {
                case SportProfile.Cycling:
                    thiz.OvertakingDistance = distance;
                    break;
                case SportProfile.Running:
                    thiz.OvertakingDistanceRunning = distance;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sportProfile));
            }
        }

        /// <summary>
        /// Returns the shared static array itself, so a caller that changes an element changes the
        /// choices for everyone.
        /// </summary>
        public static double[] GetOvertakingDistances(SportProfile sportProfile)
        {
            switch (sportProfile)
            {
                case SportProfile.Cycling:
                    return UserSettingsData.OvertakingDistancesCycling;
                case SportProfile.Running:
                    return UserSettingsData.OvertakingDistancesRunning;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sportProfile));
            }
        }

        /// <summary>
        /// Null value mean enabled (default state)
        /// </summary>
        public static bool AreRiderLabelsEnabled(this UserSettingsData thiz)
        {
            // On a non-null object only Show returns true; every other RiderLabelsVisibility value
            // turns labels off.
            if (thiz == null) return true;
            return thiz.RiderLabelsVisibility == RiderLabelsVisibility.Show;
        }
    }
}

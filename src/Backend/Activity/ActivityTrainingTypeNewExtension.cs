/*
 * Maps activity training types to fixed lowercase wire strings and back, and derives a training
 * type from an event type.
 */
using Sydenor.Backend.Event;

namespace Sydenor.Backend.Activity
{
    public static class ActivityTrainingTypeNewExtension
    {
        /// <summary>
        /// The seven named types get their own strings; every other value, Unspecified included,
        /// becomes "unknown".
        /// </summary>
        public static string ConvertToString(this ActivityTrainingTypeNew thiz)
        {
            return thiz switch
            {
                ActivityTrainingTypeNew.FreeRide => "freeride",
                ActivityTrainingTypeNew.Route => "route",
                ActivityTrainingTypeNew.RouteTimeTrial => "routeTimetrial",
                ActivityTrainingTypeNew.Workout => "workout",
                ActivityTrainingTypeNew.WorkoutFtpTest => "workoutFtpTest",
                ActivityTrainingTypeNew.Race => "race",
                ActivityTrainingTypeNew.GroupRide => "groupRide",
                _ => "unknown"
            };
        }

        public static ActivityTrainingTypeNew ToActivityTrainingType(this string name)
        {
            // The match is exact and case-sensitive, so "Route" or "unknown" map to Unspecified;
            // round-tripping therefore preserves only the seven named types.
            return name switch
            {
                "freeride" => ActivityTrainingTypeNew.FreeRide,
                "route" => ActivityTrainingTypeNew.Route,
                "routeTimetrial" => ActivityTrainingTypeNew.RouteTimeTrial,
                "workout" => ActivityTrainingTypeNew.Workout,
                "workoutFtpTest" => ActivityTrainingTypeNew.WorkoutFtpTest,
                "race" => ActivityTrainingTypeNew.Race,
                "groupRide" => ActivityTrainingTypeNew.GroupRide,
                _ => ActivityTrainingTypeNew.Unspecified
            };
        }
            
        public static ActivityTrainingTypeNew ToActivityTrainingType(this EventType eventType)
        {
            // Only Race and GroupRide events have a training type; every other event type yields
            // Unspecified.
            return eventType switch
            {
                EventType.Race => ActivityTrainingTypeNew.Race,
                EventType.GroupRide => ActivityTrainingTypeNew.GroupRide,
                _ => ActivityTrainingTypeNew.Unspecified
            };
        }
    }
}

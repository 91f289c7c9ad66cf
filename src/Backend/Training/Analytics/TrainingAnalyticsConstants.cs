/*
 * Names and values for building the activity record analytics event: the event name, training-type
 * and bike-type strings, an unknown value, and parameter keys. The value strings are internal to
 * the assembly, while the parameter names are public.
 */
namespace Sydenor.Backend.Training.Analytics
{
    public static class TrainingAnalyticsConstants
    {
        internal const string EventName = "activity_record_event";

        /// <summary>
        /// These five strings match the member names of AnalyticTrainingType one for one, Training
        /// included, so ToString on that enum yields the same text.
        /// </summary>
        internal const string TrainingTypeTraining = "Training";
        internal const string TrainingTypeTimeTrial = "TimeTrial";
        internal const string TrainingTypeWorkout = "Workout";
        internal const string TrainingTypeGroupRide = "GroupRide";
        internal const string TrainingTypeRace = "Race";

        /// <summary>
        /// A shared fallback string for parameters whose value is unknown.
        /// </summary>
        internal const string UnknownValue = "unknown";

        internal const string BikeTypeRoad = "Road";
        /// <summary>
        /// Spelled TT rather than the BikeType member name TimeTrial, so calling ToString on that
        /// enum will not produce this value.
        /// </summary>
        internal const string BikeTypeTimeTrial = "TT";

        /// <summary>
        /// Parameter keys are snake_case. Most constant names end in ParamName, but
        /// AutoCameraEnabled, PowerAvailability, AutoPauseEnabled and PersonalBestEnabled do not,
        /// although their values are keys all the same.
        /// </summary>
        public const string TrainingTypeParamName = "training_type";
        public const string DurationParamName = "duration";
        public const string PauseDurationParamName = "pause_duration";
        public const string WarmUpDurationParamName = "warm_up_duration";
        public const string CoolDownDurationParamName = "cool_down_duration";
        public const string RouteIdParamName = "route_id";
        public const string WorkoutIdParamName = "workout_id";
        public const string EventIdParamName = "event_id";
        public const string BikeTypeParamName = "bike_type";
        public const string SportTypeParamName = "sport_type";
        public const string CompletionPercentParamName = "completion_percent";
        public const string EventReenterParamName = "event_reenter";
        public const string StartedFromTutorialParamName = "started_from_tutorial";
        public const string SkipParamName = "skip";
        public const string LateStartParamName = "late_start";
        public const string DraftingEnableParamName = "drafting_enable";
        public const string FrameCountParamName = "frame_count";
        public const string CancelledByUserParamName = "cancelled_by_user";
        public const string ActivityCreatedParamName = "activity_created";
        public const string GhostRidersCountParamName = "ghost_riders_count";
        public const string AutoCameraEnabled = "auto_camera_enabled";
        public const string VirtualRidersCountParamName = "virtual_riders_count";
        public const string ActivityIdParamName = "activity_id";
        public const string PowerAvailability = "power_availability";
        public const string AutoPauseEnabled = "auto_pause_enabled";
        public const string RealityLevelValueParamName = "reality_level";
        public const string PersonalBestEnabled = "personal_best_enabled";
    }
}

/*
 * Collects analytic event names, user property keys and event parameter keys as string constants,
 * with the login/signup and ride-next keys nested in their own static classes. Because they are
 * const, each string is copied into calling code when that code compiles, so a changed value
 * reaches other assemblies only after they are rebuilt. Internal members are usable only inside
 * this assembly.
 */
namespace Sydenor.Backend.AnalyticsNew
{
    public static class AnalyticConstants
    {
        /// <summary>
        /// Names of the events themselves, as opposed to the parameter and property keys further
        /// down.
        /// </summary>
        public const string AppStartEventName = "app_started";
        public const string ElementDisplayEvent = "element_displayed_event";
        public const string InteractionEvent = "interaction_event";
        public const string LowMemoryEvent = "low_memory";
        public const string PanoramaUsedEvent = "panorama_used_event";
        public const string VideoPlayerUsedEvent = "videoplayer_used";
        public const string ResumeOrRestartTimeout = "resume_or_restart_timeout";




        /// <summary>
        /// Keys for user properties, as distinct from event parameters.
        /// </summary>
        public const string UserPropertyUserIdName = "user_sydenor_id";
        public const string UserPropertyUserTypeName = "user_type";
        public const string UserPropertyTgLoginName = "tg_login";
        public const string UserPropertyTgSubscriptionName = "tg_subscription";




        /// <summary>
        /// Keys for the app name, app version and event creation time parameters.
        /// </summary>
        public const string EventParamAppName = "app_name";
        public const string EventParamAppVersion = "app_version";
        public const string EventParamCreatedTimeStampMicros = "created_timestamp_micros";


        /// <summary>
        /// Keys describing the device: name, model, unique id, graphics unit and processor.
        /// </summary>
        public const string DeviceNameParamName = "device_name";
        public const string DeviceModelParamName = "device_model";
        public const string DeviceUidParamName = "device_unique_identifier";

        public const string GraphicsUnitNameParamName = "graphics_device_name";
        public const string ProcessorTypeParamName = "processor_type";

        /// <summary>
        /// These seven keys cover route browsing; six of them line up by name with the With methods
        /// of ICategorySelectedAnalyticsEvent.
        /// </summary>
        public const string RouteIdParamName = "route_id";
        public const string CategoryIdParamName = "category_id";
        public const string OrderByParamName = "order_by";
        public const string OrderTypeParamName = "order_type";
        public const string SportProfileParamName = "sport_profile";
        public const string ArFirstParamName = "ar_first";
        public const string ArOnlyParamName = "ar_only";

        /// <summary>
        /// Parameter keys for the panorama-used event; the two internal strings after them name the
        /// modes, matching AnalyticPanoramaModeType's two members.
        /// </summary>
        public const string PanoramaUsedRouteIDParam = "panorama_used_route_id";
        public const string PanoramaUsedSettingParam = "panorama_used_setting";
        public const string PanoramaUsedModeParam = "panorama_used_mode";
        internal const string PanoramaModeSpectatorValue = "spectator";
        internal const string PanoramaModeTrainingValue = "training";




        /// <summary>
        /// Keys for the id and the name of a user's choice.
        /// </summary>
        public const string UserChoiceId = "user_choice_id";
        public const string UserChoiceName = "user_choice_name";

        /// <summary>
        /// Keys that place an event in the UI: calling classes, parent screen, element, ids, view,
        /// page and content.
        /// </summary>
        public const string CallerSharedParameter = "caller";
        public const string CallerBaseClassParameter = "caller_base_class";
        public const string CallerClassParameter = "caller_class";
        public const string ParentScreenParameter = "parent_screen";
        public const string ElementType = "element_type";
        public const string ElementName = "element_name";
        public const string UiId = "ui_id";
        public const string InteractionId = "interaction_id";
        public const string DisplayView = "displayed_view";
        public const string CurrentPage = "current_page";
        public const string ContentId = "content_id";

        /// <summary>
        /// Keys for the video-player-used event, all sharing its videoplayer_used prefix.
        /// </summary>
        public const string VideoPlayerUsedRouteIdParam = "videoplayer_used_route_id";
        public const string VideoPlayerUsedQualityParam = "videoplayer_used_quality";
        public const string VideoPlayerUsedDownloadedParam = "videoplayer_used_downloaded";
        public const string UVideoPlayerUsedSelectedOptionParam = "videoplayer_used_selected_option";
        public const string VideoPlayerUsedTypeParam = "videoplayer_used_type";

        /// <summary>
        /// Keys for the low-memory event: three memory figures, then device id and session count
        /// and time.
        /// </summary>
        public const string MemoryAllocatedParam = "allocated";
        public const string MemoryMonoParam = "mono";
        public const string MemoryReservedParam = "reserved";
        public const string MemoryDeviceUniqueIdParam = "device_unique_id";
        public const string MemorySessionCountParam = "device_session_count";
        public const string MemorySessionTimeParam = "device_session_time";

        /// <summary>
        /// Internal sport type strings for cycling and running.
        /// </summary>
        internal const string SportTypeCycling = "Cycling";
        internal const string SportTypeRunning = "Running";




        /// <summary>
        /// Login and signup event names with their parameter keys.
        /// </summary>
        public static class LoginSignup
        {
            public const string LoginEventName = "user_login_action";
            public const string SignupEventName = "user_signup_action";

            public const string SignupSuccessParameterName = "signup_success";
            public const string SignupResultParameterName = "signup_result";
            public const string LoginTypeParameterName = "login_type";
            public const string LoginSuccessParameterName = "login_success";
            public const string LoginResultParameterName = "login_result";
        }


        /// <summary>
        /// Ride-next event; its route_id value equals RouteIdParamName's, so both keys read the
        /// same.
        /// </summary>
        public static class RideNext
        {
            public const string EventName = "ride_next_interaction";
            public const string ConfirmedParameterName = "confirmed";
            public const string ActionTypeParameterName = "action_type";
            public const string RouteIdParameterName = "route_id";
        }
    }
}

/*
 * Defines the shape of a virtual partner record and maps the API's mode string to RouteRecordMode.
 */
using Sydenor.Backend.User;
using System;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public static class RouteRecordModeExtension
    {
        public const string TimeTrialStringValue = "timetrial";
        public const string NormalTrialStringValue = "normal";
        public static RouteRecordMode ParseFromString(string value)
        {
            // Matching ignores case, so "TimeTrial" maps to TimeTrial; null or unknown values map
            // to Unspecified.
            switch (value?.ToLower())
            {
                case TimeTrialStringValue:
                    return RouteRecordMode.TimeTrial;
                case NormalTrialStringValue:
                    return RouteRecordMode.Normal;
                default:
                    return RouteRecordMode.Unspecified;
            }
        }
    }

    public class VirtualPartnerData
    {
        public int ActivityId;
        public string UserName;
        public UserGender UserGender;
        public string UserAvatarUrl;
        public int UserFtp;
        public TimeSpan Duration;
        public string DeviceName;
        public float AveragePowerPerKg;
        public float AverageSpeed;
        public RouteRecordMode RecordMode;
        public VirtualPartnerType Type;
        public int JerseyId;
        /// <summary>
        /// Serializers that honor NonSerialized skip Selected.
        /// </summary>
        [NonSerialized]
        public bool Selected;
    }
}

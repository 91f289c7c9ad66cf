/*
 * Describes one recorded activity as a request body: route, start and end times, duration, type,
 * distance, ascent, user, device and a B2B flag, with each property bound to a camelCase wire name
 * by its DataMember attribute.
 */
using System;
using System.Runtime.Serialization;
using Sydenor.Backend.Activity;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.LorvaVo {
    public class TgActivityRequestData {
        [DataMember(Name = "routeId")]
        public int RouteId { get; set; }

        [DataMember(Name = "startTime")]
        public DateTimeOffset Start { get; set; }

        [DataMember(Name = "endTime")]
        public DateTimeOffset End { get; set; }

        /// <summary>
        /// Whole seconds, stored as its own field and not derived from Start and End.
        /// </summary>
        [DataMember(Name = "activityDurationSec")]
        public int ActivityDuration { get; set; }

        [DataMember(Name = "activityType")]
        public string ActivityType { get; set; }

        //Can be 0 if not using e.g. using smart trainer.
        [DataMember(Name = "distanceMeters")]
        public double Distance { get; set; }

        [DataMember(Name = "ascentMeters")]
        public double Ascent { get; set; }

        [DataMember(Name = "userId")]
        public int UserId { get; set; }

        // Nullable if there is not connected device.
        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "isB2B")]
        public bool IsB2B { get; set; }
    }
}

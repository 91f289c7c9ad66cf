/*
 * Root of the live-segments reply: the premium flag chooses the connection type, and each listed
 * segment is converted and then validated.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.LiveSegment.Api.Model
{
    public class LiveSegmentsInfoData
    {
        [DataMember(Name = "premiumUser")] public bool IsPremiumUser { get; set; }

        [DataMember(Name = "segments")]
        public List<LiveSegmentItemData> Segments { get; set; } = new List<LiveSegmentItemData>();
    }
}

/*
 * Raw effort record from the live-segment JSON reply; LiveSegmentConvertor turns it into
 * LiveSegmentEffort, normalising Type and converting whole seconds to a TimeSpan.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.LiveSegment.Api.Model
{
    [Serializable]
    public class LiveSegmentEffortItemData
    {
        [DataMember(Name = "type")] public string Type { get; set; }

        [DataMember(Name = "time")] public long TimeSeconds { get; set; }

        [DataMember(Name = "name")] public string UserName { get; set; }

        [DataMember(Name = "date")] public DateTime? Date { get; set; }
    }
}

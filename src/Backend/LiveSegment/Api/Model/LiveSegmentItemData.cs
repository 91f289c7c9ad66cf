/*
 * Raw segment record from the JSON reply, mapped field by field onto LiveSegmentItem by
 * LiveSegmentConvertor.Convert.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.LiveSegment.Api.Model
{
    [Serializable]
    public class LiveSegmentItemData
    {
        [DataMember(Name = "segmentId")] public long SegmentId { get; set; }

        [DataMember(Name = "name")] public string Name { get; set; }

        [DataMember(Name = "distance")] public double Distance { get; set; }

        [DataMember(Name = "elevationDifference")]
        public int Ascent { get; set; }

        [DataMember(Name = "averageGrade")] public double AverageGrade { get; set; }

        /// <summary>
        /// Read as [latitude, longitude]; a null or one-element array yields a null location, and
        /// the manager then drops the segment.
        /// </summary>
        [DataMember(Name = "startLatLng")] public double[] StartGpsLocation { get; set; }

        [DataMember(Name = "endLatLng")] public double[] EndGpsLocation { get; set; }
        
        /// <summary>
        /// Null here gives the converted segment an empty point list.
        /// </summary>
        [DataMember(Name = "points")] public LiveSegmentPointItemData Points { get; set; }

        [DataMember(Name = "efforts")]
        public List<LiveSegmentEffortItemData> Efforts { get; set; } = new List<LiveSegmentEffortItemData>();
    }
}

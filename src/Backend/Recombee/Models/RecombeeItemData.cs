/*
 * Typed view of a recommended item's properties. Each settable property is tagged with the
 * property name it is read from, and RecombeeUtils.ToRecombeeItem fills them by reflection.
 * Untagged, get-only helpers turn the raw comma-separated country string and the entity and event
 * type strings into more useful forms when read.
 */
using System;
using System.Collections.Generic;
using fastJSON;

namespace Sydenor.Backend.Recombee.Models
{
    public class RecombeeItemData
    {
        [RecombeeName("itemId")]
        public string ItemId { get; set; }

        [RecombeeName("averageSlopeInDegrees")]
        public long? AverageSlopeInDegrees { get; set; }
        
        [RecombeeName("countryCode")]
        public string CountryCode { get; set; }
        
        /// <summary>
        /// Splits on commas, so "DE,AT" gives two codes. The result is null when CountryCode is
        /// null.
        /// </summary>
        public IEnumerable<string> CountryCodes => CountryCode?.Split(',');

        [RecombeeName("createdByUsername")]
        public string CreatedByUsername { get; set; }

        [RecombeeName("distanceInMeters")]
        public double? DistanceInMeters { get; set; }

        [RecombeeName("duration")]
        public double? Duration { get; set; }

        [RecombeeName("elevationInMeters")]
        public double? ElevationInMeters { get; set; }

        [RecombeeName("entityType")]
        public string EntityTypeString { get; set; }

        /// <summary>
        /// Parsed case-insensitively on every read. A missing or unknown entity type string makes
        /// Enum.Parse throw.
        /// </summary>
        public RecombeeEntityType EntityType => (RecombeeEntityType) Enum.Parse(typeof(RecombeeEntityType), EntityTypeString, true);

        [RecombeeName("eventType")]
        public string EventTypeString { get; set; }

        /// <summary>
        /// A null or empty string gives null instead of throwing, but a non-empty string that
        /// matches no RecombeeEventType value still throws.
        /// </summary>
        public RecombeeEventType? EventType => !string.IsNullOrEmpty(EventTypeString) ? (RecombeeEventType?) Enum.Parse(typeof(RecombeeEventType), EventTypeString, true) : null;
        
        [RecombeeName("filterTags")]
        public IEnumerable<string> FilterTags { get; set; }

        [RecombeeName("if")]
        public double? IF { get; set; }

        [RecombeeName("intervalType")]
        public long? IntervalType { get; set; }

        [RecombeeName("maxVideoQuality")]
        public long? MaxVideoQuality { get; set; }

        [RecombeeName("name")]
        public string Name { get; set; }

        [RecombeeName("np")]
        public double? NP { get; set; }

        [RecombeeName("rating")]
        public long? Rating { get; set; }

        [RecombeeName("restrictions")]
        public IEnumerable<string> Restrictions { get; set; }

        /// <summary>
        /// Non-nullable, unlike most numeric fields here, so it stays 0 when the recommendation has
        /// no value for it.
        /// </summary>
        [RecombeeName("sydenorId")]
        public long SydenorId { get; set; }

        [RecombeeName("sports")]
        public IEnumerable<string> Sports { get; set; }

        [RecombeeName("startDateTime")]
        public DateTime? StartDateTime { get; set; }

        [RecombeeName("stravaLiveSegmentsCount")]
        public long? StravaLiveSegmentsCount { get; set; }

        [RecombeeName("supportsAugmentedReality")]
        public bool? SupportsAugmentedReality { get; set; }

        [RecombeeName("thumbnail")]
        public string Thumbnail { get; set; }

        [RecombeeName("tss")]
        public double? TSS { get; set; }
    }
}

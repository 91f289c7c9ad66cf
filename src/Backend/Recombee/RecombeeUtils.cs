/*
 * Helpers between app ids and recommendation items: building typed item ids and mapping returned
 * recommendations onto RecombeeItemData by matching RecombeeName attributes to property names,
 * with type conversion done by ConvertType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sydenor.Backend.Recombee.Models;
using Recombee.ApiClient.Bindings;

namespace Sydenor.Backend.Recombee
{
    public static partial class RecombeeUtils
    {
        public static string ToRecombeeItemId(string itemId, RecombeeEntityType entityType, RecombeeEventType? eventType = null)
        {
            // An event id needs its event type to choose between the race and group-ride prefixes,
            // so an Event without one is rejected.
            if (entityType == RecombeeEntityType.Event && eventType == null)
            {
                throw new ArgumentNullException(nameof(entityType));
            }

            switch (entityType)
            {
                case RecombeeEntityType.Event:
                    // Any event type other than Race gets the group-ride prefix, so "42" becomes
                    // "event-race-42" or "event-groupRide-42".
                    return eventType == RecombeeEventType.Race ? $"event-race-{itemId}" : $"event-groupRide-{itemId}";
                case RecombeeEntityType.Route:
                    return $"route-{itemId}";
                case RecombeeEntityType.Workout:
                    return $"workout-{itemId}";
                case RecombeeEntityType.Challenge:
                    return $"challenge-{itemId}";
                default:
                    throw new ArgumentOutOfRangeException(nameof(entityType));
            }
        }

        public static IEnumerable<RecombeeItemData> ToRecombeeItems(this Recommendation[] recommendations)
        {
            // Deferred LINQ: each recommendation is converted, and its Values modified, only when
            // the sequence is enumerated.
            return recommendations.Select(recommendation => ToRecombeeItem(recommendation));
        }

        public static RecombeeItemData ToRecombeeItem(this Recommendation recommendation)
        {
            // Copies the recommendation id into its own Values dictionary under "itemId", so the
            // loop below fills ItemId like any other tagged property. This changes the caller's
            // Values.
            recommendation.Values["itemId"] = recommendation.Id;

            var recombeeItemData = new RecombeeItemData();
            foreach (var recombeeItemDataProperty in typeof(RecombeeItemData).GetProperties())
            {
                // Untagged properties such as CountryCodes or EntityType get no name and are
                // skipped, which also keeps SetValue off get-only properties.
                var recombeeNameAttribute = recombeeItemDataProperty.GetCustomAttributes(true).OfType<RecombeeNameAttribute>()?.FirstOrDefault();
                var recombeeName = recombeeNameAttribute?.Name;
                if (!string.IsNullOrEmpty(recombeeName) && recommendation.Values.ContainsKey(recombeeName))
                {
                    var recombeeValue = recommendation.Values[recombeeName];
                    // Nullable types are unwrapped first, so a long? property asks ConvertType for
                    // long. Properties whose name is absent from Values keep their defaults.
                    var valueType = Nullable.GetUnderlyingType(recombeeItemDataProperty.PropertyType) ?? recombeeItemDataProperty.PropertyType;
                    var convertedValue = ConvertType(recombeeValue, valueType);
                    recombeeItemDataProperty.SetValue(recombeeItemData, convertedValue);
                }
            }
            return recombeeItemData;
        }
    }
}

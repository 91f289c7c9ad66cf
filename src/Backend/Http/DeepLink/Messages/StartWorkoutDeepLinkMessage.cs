/*
 * Parses a start-workout deep link that requires both workout-id and route-id as integers.
 * Workout-id is checked first, so a link missing both is reported as missing workout-id.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class StartWorkoutDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "start-workout";
        private const string RouteIdParameterCaption = "route-id";
        
        private const string WorkoutIdParameterCaption = "workout-id";
        
        public int RouteId { get; }
        public int WorkoutId { get; }
        
        public StartWorkoutDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
            var parameters = ParseParametersFromUri(uri);
            if (!TryGetParameterAsInt(parameters, WorkoutIdParameterCaption, out var workoutIdParameter)) {
                throw new ArgumentException($"Cannot process deeplink: '{uri.Host}'. Missing parameter: '{WorkoutIdParameterCaption}' in the url: {uri.OriginalString}");
            }
            if (!TryGetParameterAsInt(parameters, RouteIdParameterCaption, out var routeIdParameter)) {
                throw new ArgumentException($"Cannot process deeplink: '{uri.Host}'. Missing parameter: '{RouteIdParameterCaption}' in the url: {uri.OriginalString}");
            }
            
            // Both properties are assigned only after both parameters have been found.
            WorkoutId = workoutIdParameter;
            RouteId = routeIdParameter;
        }
    }
}

/*
 * Builds the "tutorial_ride_finished" custom event, recording the route id and how much of the
 * route was covered.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.UI.Braze.Data.CustomEvent {
    public class TutorialRideFinishedEvent : BasicBrazeCustomEvent {

        private const string EventName = "tutorial_ride_finished";
        private const string CustomPropertyCompletionRate = "completion_rate";
        private const string CustomPropertyRouteId = "route_id";

        public TutorialRideFinishedEvent(int routeId, double elapsedDistance, double totalDistance) : base(EventName) {

            // NaN and infinite values are rejected before they can reach the division below.
            if (Double.IsInfinity(elapsedDistance) || Double.IsNaN(elapsedDistance)) {
                throw new ArgumentException("The value of parameter elapsedDistance must be valid number - " +
                                            $"value {elapsedDistance} passed.");
            }
            if (Double.IsInfinity(totalDistance) || Double.IsNaN(totalDistance)) {
                throw new ArgumentException("The value of parameter totalDistance must be valid number - " +
                                            $"value {totalDistance} passed.");
            }

            // Only exact zero is rejected; a negative total still passes.
            if (totalDistance == 0) {
                throw new DivideByZeroException("Teh value of parameter totalDistance must  not be zero");
            }

            // For example, elapsedDistance 7500 and totalDistance 10000 give a completion rate of
            // 0.75. Nothing clamps the ratio, so an elapsed value above the total yields more than
            // 1.
            Properties = new Dictionary<string, object>() {
                [CustomPropertyCompletionRate] = elapsedDistance / totalDistance,
                [CustomPropertyRouteId] = routeId
            };
        }
    }
}

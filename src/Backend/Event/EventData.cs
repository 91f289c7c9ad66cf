using System;
using System.Collections.Generic;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// An online event (race or group ride) as the API lists it. Distance is in metres;
    /// StartTimeUtc is server time.
    /// </summary>
    public class EventData
    {
        public int Id;
        public string Name;
        public EventType Type;
        public EventStatus Status;
        public int RouteId;
        public string RouteProfileUrl;
        public double Distance;
        public DateTime StartTimeUtc;
        public string OwnerName;
        public string OwnerAvatarUrl;
        public int Capacity;
        public bool SmartTrainersOnly;
        public bool PasswordRequired;
        public bool IsExclusive;
        public bool Drafting;
        public int Laps;
        public bool IsMultiLap;
        /// <summary>
        /// Ids of the registered riders.
        /// </summary>
        public List<int> RacerIds = new List<int>();
        public List<EventRiderData> Racers = new List<EventRiderData>();
        /// <summary>
        /// How long after the start a rider may still join.
        /// </summary>
        public int AllowedLateStartSeconds;
        /// <summary>
        /// True when riding the event needs no subscription.
        /// </summary>
        public bool FreeAccess;
        /// <summary>
        /// Set when riders register on an outside web page instead of in the app.
        /// </summary>
        public string ExternalRegistrationUrl;
        public bool SuitableForCycling;
        public bool SuitableForRunning;
        /// <summary>
        /// Jersey every rider of the event wears; null leaves each rider's own.
        /// </summary>
        public int? ForceJerseyId;

        /// <summary>
        /// Sport profiles other than cycling and running accept every event.
        /// </summary>
        public bool IsSuitableForSport(SportProfile profile)
        {
            if (profile == SportProfile.Cycling)
            {
                return SuitableForCycling;
            }

            if (profile == SportProfile.Running)
            {
                return SuitableForRunning;
            }

            return true;
        }

        public bool IsUserRegistered(int userId)
        {
            return RacerIds != null && RacerIds.Contains(userId);
        }

        /// <summary>
        /// An external event is organised outside the app, with registration on its own web page.
        /// </summary>
        public bool IsExternal()
        {
            return !string.IsNullOrEmpty(ExternalRegistrationUrl);
        }

        public bool IsInAppRegistrationPossible()
        {
            return !IsExternal();
        }
    }
}

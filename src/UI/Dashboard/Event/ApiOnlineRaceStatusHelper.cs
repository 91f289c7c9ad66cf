/*
 * Builds ApiEventFilter objects for event list queries. CreateFilterFor turns a list filter choice
 * into a status plus user-involvement flags. CreateUpcomingEventsFilter fills in the type,
 * exclusivity, start date and an unfinished flag. Both end in SetSportProfile, which marks the
 * filter for cycling or running and throws ArgumentOutOfRangeException for any other profile.
 */
using System;
using Sydenor.Backend.Event;
using Sydenor.Backend.User.Settings;

namespace Sydenor.UI.Dashboard.Event
{
    public static class ApiOnlineRaceStatusHelper
    {
        public const int DefaultLimit = 100;

        public static ApiEventFilter CreateFilterFor( EventsListFilter filterType, SportProfile sportProfile, bool exclusiveFirst = false )
        {
            var filter = new ApiEventFilter( limit: DefaultLimit )
            {
                Status = RaceListFilterToRaceStatus( filterType )
            };

            filter.ExclusiveFirst = exclusiveFirst;

            // The My list asks for unfinished events the user is involved in; its Status stays
            // null because the mapping below has no case for My.
            if( filterType == EventsListFilter.My )
            {
                filter.UserInvolved = true;
                filter.Finished = false;
            }

            SetSportProfile( sportProfile, filter );

            return filter;
        }
        
        /// <summary>
        /// Current maps to Active and Upcoming to Planned; every other filter, My included, leaves
        /// Status null.
        /// </summary>
        public static ApiEventStatus? RaceListFilterToRaceStatus( EventsListFilter filterType )
        {
            return filterType switch
            {
                EventsListFilter.Current  => ApiEventStatus.Active,
                EventsListFilter.Upcoming => ApiEventStatus.Planned,
                _                         => null
            };
        }

        public static ApiEventFilter CreateUpcomingEventsFilter( EventType eventType, SportProfile sportProfile, bool exclusive, DateTime? dateFrom = null,
                                                                 int limit = DefaultLimit )
        {
            var filter = new ApiEventFilter( limit: limit )
            {
                Type = eventType,
                IsExclusive = exclusive,
                Finished = false,
                DateFrom = dateFrom
            };

            SetSportProfile( sportProfile, filter );

            return filter;
        }

        /// <summary>
        /// Sets exactly one suitability flag; on the exception path the caller never gets the
        /// filter back.
        /// </summary>
        private static void SetSportProfile( SportProfile profile, ApiEventFilter filter )
        {
            switch( profile )
            {
                case SportProfile.Cycling:
                    filter.SuitableForCycling = true;
                    break;

                case SportProfile.Running:
                    filter.SuitableForRunning = true;
                    break;

                default:
                    throw new ArgumentOutOfRangeException( nameof(profile), profile, null );
            }
        }
    }
}

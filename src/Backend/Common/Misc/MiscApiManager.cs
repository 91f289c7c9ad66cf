/*
 * Serves customer-care contact data and event image URLs through two caches, each built from a
 * local loader, a server refresh and a lifetime. It also offers a one-off GeoIP lookup. Contact
 * data is persisted through MiscDao and kept current by a clock scheduler that RefreshAsync
 * drives; the scheduler refreshes only when that cache has expired. Image URLs live only in an
 * in-memory dictionary. Synchronous getters return the cached value with an expired flag, and
 * async getters ask for a fresh value. Server failures become null results rather than exceptions.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using Sydenor.Backend.Common.Misc.CustomerCare;
using Sydenor.Backend.Common.Misc.GeoIp;
using Sydenor.Backend.Event;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;

namespace Sydenor.Backend.Common.Misc
{
    [UsedImplicitly]
    public class MiscApiManager : IRefreshable
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();
        
        /// <summary>
        /// When AlwaysRefreshFromApi is set, all three spans below collapse to this one minute. The
        /// spans are properties, so the flag is read again on each use.
        /// </summary>
        private static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);
        
        private static TimeSpan RefreshTimeSpan =>
            AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromMinutes(10);

        private static TimeSpan CustomerCareContactCacheValidTimSpan =>
            AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromDays(1);

        private static TimeSpan EventImageUrlCacheValidTimSpan =>
            AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromHours(1);

        private readonly HttpRequestManager requestManager;
        private readonly MiscDao dao;

        private readonly CacheSyncOne<CustomerCareContactData> customerCareContactCache;

        /// <summary>
        /// Keyed by event id only, so entries for different event types with the same id share one
        /// slot.
        /// </summary>
        private readonly ConcurrentDictionary<int, string> eventImageUrlStorage =
            new ConcurrentDictionary<int, string>();

        private readonly CacheSync<EventGraphQLIdentifier, string> eventImageUrlCache;
        private readonly SchedulePolicyAsync scheduler;

        public MiscApiManager(HttpRequestManager requestManager, MiscDao dao)
        {
            this.requestManager = requestManager ?? throw new ArgumentNullException(nameof(requestManager));
            this.dao = dao ?? throw new ArgumentNullException(nameof(dao));

            customerCareContactCache = new CacheSyncOne<CustomerCareContactData>(
                dao.LoadCustomerCareContact,
                RefreshCustomerCareContactFromServer,
                CustomerCareContactCacheValidTimSpan);

            eventImageUrlCache = new CacheSync<EventGraphQLIdentifier, string>(
                EventImageUrlFromStorage,
                RefreshEventImageUrlFromGraphQl,
                EventImageUrlCacheValidTimSpan);

            // The stored copy is read once more here so the cache expires one day (or one debug
            // minute) after that copy was fetched. For example, a copy saved at 08:00 yesterday
            // expires at 08:00 today.
            var loaded = dao.LoadCustomerCareContact();
            if (loaded != null)
            {
                customerCareContactCache.SetExpiration(loaded.LastUpdate + CustomerCareContactCacheValidTimSpan);
            }

            // The interval is passed in whole seconds, so the normal 10 minutes becomes 600.
            scheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync(
                (int) RefreshTimeSpan.TotalSeconds, TryRefreshCustomerCareData);
        }

        /// <summary>
        /// The cached value is returned even when expired. Callers use the flag to decide whether
        /// to fetch again with GetCustomerCareContactAsync.
        /// </summary>
        public CustomerCareContactData GetCustomerCareContact(out bool expired)
        {
            expired = customerCareContactCache.IsExpired();
            return customerCareContactCache.Get();
        }

        public async Task<CustomerCareContactData> GetCustomerCareContactAsync()
        {
            return await customerCareContactCache.GetFreshAsync();
        }

        /// <summary>
        /// Any exception, cancellation included, is logged as a warning and turned into null, so
        /// callers must handle a null result.
        /// </summary>
        public async Task<GeoIpData> GetGeoIpData(CancellationToken token)
        {
            try
            {
                return await new GeoIpApiGatewayOperation(token)
                    .SendAsync(requestManager, QueueId.ServiceRequests)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to get data GeoIp data from server.");
                return null;
            }
        }

        /// <summary>
        /// Expiry and lookup both use the (id, type) key, but the storage fallback ignores the
        /// type.
        /// </summary>
        public string GetEventImageUrl(int eventId, EventType eventType, out bool isExpired)
        {
            var id = new EventGraphQLIdentifier(eventId, eventType);
            isExpired = eventImageUrlCache.IsExpired(id);
            return eventImageUrlCache.Get(id);
        }

        public async Task<string> GetEventImageUrlAsync(int eventId, EventType eventType, CancellationToken token)
        {
            return await eventImageUrlCache.GetFreshAsync(new EventGraphQLIdentifier(eventId, eventType), token);
        }

        /// <summary>
        /// Runs the contact refresh only when the clock scheduler says the interval has passed. The
        /// call cannot be cancelled.
        /// </summary>
        public Task RefreshAsync()
        {
            return scheduler.RunIfScheduled(CancellationToken.None);
        }

        private async Task<CustomerCareContactData> RefreshCustomerCareContactFromServer()
        {
            try
            {
                // A new default CancellationToken cannot be cancelled, so a refresh started by the
                // cache or scheduler runs to completion.
                var result = await new CustomerCareInfoDataCdnOperation(new CancellationToken())
                    .SendAsync(requestManager, QueueId.ServiceRequests)
                    .ConfigureAwait(false);

                // The result is saved before it is returned, so the next start-up loads it and its
                // LastUpdate sets the expiry.
                dao.Save(result);

                return result;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to get fresh instance of CustomerCareContactData from server.");
                return null;
            }
        }

        private async Task<string> RefreshEventImageUrlFromGraphQl(EventGraphQLIdentifier identifier,
            CancellationToken token)
        {
            try
            {
                var url = (await new EventImageUrlGraphQLOperation(identifier.Type, identifier.Id, token)
                    .SendAsync(requestManager, QueueId.ServiceRequests)
                    .ConfigureAwait(false));

                // TryAdd keeps the first URL stored for an id. Later refreshes return the new URL
                // to the cache but leave the stored one as it is.
                eventImageUrlStorage.TryAdd(identifier.Id, url);

                return url;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Loader for the image URL cache. It returns null when no URL has been stored for the id.
        /// </summary>
        private string EventImageUrlFromStorage(EventGraphQLIdentifier identifier)
        {
            if (!eventImageUrlStorage.TryGetValue(identifier.Id, out var value))
                return null;

            return value;
        }
        
        /// <summary>
        /// The token is ignored. The result always reports success, even when the refresh produced
        /// null.
        /// </summary>
        private async Task<ScheduledActionResult> TryRefreshCustomerCareData(CancellationToken _)
        {
            if (customerCareContactCache.IsExpired())
            {
                await customerCareContactCache.GetFreshAsync();
            }

            return ScheduledActionResultFactory.Successful;
        }

        /// <summary>
        /// Cache key for image URLs. Default struct equality compares Id and Type, so the same id
        /// with a different type is a separate cache entry.
        /// </summary>
        private struct EventGraphQLIdentifier
        {
            public int Id { get; }

            public EventType Type { get; }

            public EventGraphQLIdentifier(int id, EventType type)
            {
                Type = type;
                Id = id;
            }
        }
    }
}

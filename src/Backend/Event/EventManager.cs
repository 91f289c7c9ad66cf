/*
 * Fetches event, race and group ride details from the API, registers and unregisters the current
 * user, and keeps an estimate of server time. Time is synchronized over NTP against the API host.
 * When the synchronizer finishes, its callback runs on the UI thread and records the local clock
 * reading, the local UTC time and the server offset. StopServerTimeSynchronization then raises the
 * finished event, publishes a message on success and releases anyone waiting in
 * SynchronizeServerTimeAsync. ServerTimeUtc extrapolates from that snapshot, and the snapshot
 * counts as current for an hour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MPCommon;
using Newtonsoft.Json.Linq;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.Backend.Event
{
    using AiUnity.NLog.Core;

    public class EventManager : EventAggregatorSubscriber, IServerDateTimeProvider
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// The API's host (with the API URL's port, when it names one) answers NTP.
        /// </summary>
        private static String NtpServer => AppConfig.ApiUrl.Authority;
        /// <summary>
        /// A synchronization is treated as current for this long after it was recorded.
        /// </summary>
        private static readonly TimeSpan SynchronizationValidTimeSpan = TimeSpan.FromMinutes(60);

        private readonly int userId;
        /// <summary>
        /// Non-null exactly while a synchronization is running.
        /// </summary>
        private NtpSynchronizer ntpSynchronizer;

        private TimeSpan serverTimeOffset;
        public event EventHandler<Boolean> ServerTimeSynchronizationFinished;
        private readonly HttpRequestManager requestManager;
        private Task syncTimeTask;
        /// <summary>
        /// Holds Clock.Now at the last successful synchronization; MinValue means none has
        /// succeeded.
        /// </summary>
        private TimeSpan synchronizationClockTime = TimeSpan.MinValue;
        /// <summary>
        /// Blocks waiters in SynchronizeServerTimeAsync until StopServerTimeSynchronization sets
        /// it.
        /// </summary>
        private readonly ManualResetEvent waitHandle = new ManualResetEvent(false);

        public EventManager(int userId, HttpRequestManager requestManager) : base(null, true)
        {
            this.userId = userId;
            this.requestManager = requestManager;
        }

        public async Task<List<EventData>> GetEventsFromApi(ApiEventFilter filter,
            CancellationToken token)
        {
            var operation = new ApiOperationGetEventsList(filter);

            return await operation.SendAsync(token, true);
        }

        public DateTime SynchronizationDateTimeUtc { get; private set; }

        /// <summary>
        /// return true if synchronization is in progress, otherwise false
        /// </summary>
        public bool ServerTimeSynchronizing => this.ntpSynchronizer != null;

        /// <summary>
        /// return true if synchronization has been already done, otherwise false
        /// </summary>
        public bool ServerTimeSynchronized =>
            synchronizationClockTime != TimeSpan.MinValue
            && Clock.Now - synchronizationClockTime < SynchronizationValidTimeSpan;

        /// <summary>
        /// Goes negative once the hour has passed; MinValue when no synchronization has succeeded.
        /// </summary>
        public TimeSpan ServerTimeSynchronizationExpiresIn =>
            synchronizationClockTime != TimeSpan.MinValue
                ? synchronizationClockTime + SynchronizationValidTimeSpan - Clock.Now
                : TimeSpan.MinValue;

        /// <summary>
        /// Example: synchronized when local UTC was 12:00:00 with an offset of +2 s; 30 s of clock
        /// time later this returns 12:00:32. It keeps extrapolating after the hour is over and
        /// throws only before the first success.
        /// </summary>
        public DateTime ServerTimeUtc
        {
            get
            {
                if (synchronizationClockTime == TimeSpan.MinValue)
                {
                    throw new RaceTimeNotSynchronizedException(
                        "Synchronization Clock Time must be done before accessing ServerTimeUtc");
                }

                // get current clock since SynchronizationTime
                var timespanSiceSynchronization = Clock.Now - synchronizationClockTime;

                // return server time
                return SynchronizationDateTimeUtc + timespanSiceSynchronization + this.serverTimeOffset;
            }
        }

        public async Task<EventData> GetOnlineRaceDetailFromApi(int raceId, 
            SportProfile sportProfile, CancellationToken token)
        {
            var operation = new ApiOperationGetOnlineRaceDetail(raceId);
            var eventData = await operation.SendAsync(token, false);

            // Returns null both when the API gives no data and when the race does not suit the
            // sport profile.
            if (eventData == null)
            {
                return null;
            }

            var suitable = eventData.IsSuitableForSport(sportProfile);

            return suitable ? eventData : null;
        }

        public async Task<GroupRideData> GetGroupRideDetailFromApi(int groupRideId, 
            CancellationToken token)
        {
            var operation = new ApiOperationGetGroupRideDetail(groupRideId);
            var groupRide = await operation.SendAsync(token, false);

            if (groupRide == null)
            {
                return null;
            }

            // The leader is fetched only when a URL is given; a failed download leaves
            // VirtualLeaderData null but still returns the group ride.
            if (!String.IsNullOrEmpty(groupRide.VirtualGroupRideLeaderUrl))
            {
                var leaderData = await GetVirtualGroupRideLeaderFromCdn(
                    groupRide.VirtualGroupRideLeaderUrl, token);

                groupRide.VirtualLeaderData = leaderData;
            }

            return groupRide;
        }

        private async Task<VirtualGroupRideLeaderData> GetVirtualGroupRideLeaderFromCdn(
            String virtualLeaderDataUrl, CancellationToken token)
        {
            // Building the Uri is inside the try, so a malformed URL, a failed request,
            // cancellation or a parse error all end as a logged warning and a null result.
            try
            {
                var operation = new VirtualGroupRideLeaderCdnOperation(
                    new Uri(virtualLeaderDataUrl), token);

                return
                    await operation.SendAsync(this.requestManager,
                        QueueId.Models);
            }
            catch (Exception e)
            {
                Log.Warn(
                    $"Information about virtual group ride leader has not been downloaded from url {virtualLeaderDataUrl}.",
                    e);
            }

            return null;
        }

        public async Task Register(EventData race, String password, CancellationToken cancellationToken)
        {
            if (race == null)
                throw new ArgumentNullException(nameof(race));

            var registerOperation = new ApiOperationEventRegister(race.Id)
                {Password = password};

            // ApiOperation API call will throw SydenorApiException if registration is not succesful
            await registerOperation.SendAsync(cancellationToken);

            // If cancellation is requested after the server accepted the registration, the local
            // racer list is not updated. The user id is added only when absent, so repeated
            // registrations keep one entry.
            cancellationToken.ThrowIfCancellationRequested();

            // add racer id to list of racers in race
            if (!race.RacerIds.Contains(this.userId))
                race.RacerIds.Add(this.userId);
        }

        public async Task Unregister(EventData eventData, CancellationToken cancellationToken)
        {
            if (eventData == null)
                throw new ArgumentNullException(nameof(eventData));

            var unregisterOperation = new ApiOperationEventUnregister(eventData.Id);
            await unregisterOperation.SendAsync(cancellationToken);

            // As in Register, the local list changes only when the call completed and cancellation
            // was not requested.
            cancellationToken.ThrowIfCancellationRequested();
            eventData.RacerIds.Remove(this.userId);
        }

        // synchronize time with NTP server
        public void StartServerTimeSynchronization()
        {
            // A second call while one is running is ignored; the running synchronizer's result
            // serves both.
            if (this.ServerTimeSynchronizing)
            {
                return;
            }

            this.ntpSynchronizer = new NtpSynchronizer(NtpServer, true);
            // Results are applied on the UI thread through Execute.BeginOnUIThread, not on the
            // thread that raises Finished.
            this.ntpSynchronizer.Finished += (s, offset) =>
            {
                Execute.BeginOnUIThread
                (
                    () =>
                    {
                        // if offset == TimeSpan.MaxValue we did not receive proper answer
                        if (offset == TimeSpan.MaxValue)
                        {
                            StopServerTimeSynchronization(false);
                        }
                        else // if offset is valid, we receive proper answer
                        {
                            // The clock reading and the UTC time are taken together, so
                            // ServerTimeUtc can later add elapsed clock time to this UTC base.
                            this.synchronizationClockTime = Clock.Now;
                            this.SynchronizationDateTimeUtc = DateTime.UtcNow;
                            this.serverTimeOffset = offset;
                            StopServerTimeSynchronization(true);
                        }
                    }
                );
            };

            this.ntpSynchronizer.Start();
        }

        /// <summary>
        /// stop server time synchronization, if synchronization is in progress
        /// </summary>
        public void StopServerTimeSynchronization()
        {
            StopServerTimeSynchronization(false);
        }

        /// <summary>
        /// Asynchronous! Synchronize server time, if not synchronized before.
        /// </summary>
        public async Task SynchronizeServerTimeAsync()
        {
            // Returns at once while the previous synchronization is less than an hour old.
            if (this.ServerTimeSynchronized)
            {
                return;
            }

            // Concurrent callers await the same task instead of starting a second wait.
            if (this.syncTimeTask != null)
            {
                await this.syncTimeTask;
                return;
            }

            // Reset before starting, so a Set left over from an earlier run does not release this
            // wait early.
            this.waitHandle.Reset();

            StartServerTimeSynchronization();

            // WaitOne runs on a pool thread. This keeps the caller's thread free, which may be the
            // UI thread where the Finished callback must run to set the handle.
            this.syncTimeTask = Task.Run(() => this.waitHandle.WaitOne());
            await this.syncTimeTask;

            // Also completes after a failed synchronization, so callers check
            // ServerTimeSynchronized to learn the outcome.
            this.syncTimeTask = null;
        }

        protected override void DoDisposeManaged()
        {
            // Stopping here also sets the wait handle, which releases any pending
            // SynchronizeServerTimeAsync.
            StopServerTimeSynchronization(false);
            base.DoDisposeManaged();
        }

        public double GetServerTimeSince(DateTime time)
        {
            // Throws RaceTimeNotSynchronizedException before the first successful synchronization;
            // positive when the given time lies in the server's past.
            return (this.ServerTimeUtc - time).TotalSeconds;
        }

        /// <summary>
        /// stop server time synchronization, if synchronization is in progress
        /// </summary>
        private void StopServerTimeSynchronization(Boolean success)
        {
            // When nothing is running, no event is raised and the wait handle is not set.
            if (!this.ServerTimeSynchronizing)
                return;

            this.ntpSynchronizer.Stop();
            // Cleared before the event, so handlers see ServerTimeSynchronizing as false and can
            // start a new run.
            this.ntpSynchronizer = null;

            ServerTimeSynchronizationFinished?.Invoke(this, success);

            if (success)
            {
                // Only successful runs are announced to messenger subscribers.
                this.messenger.PublishOnCurrentThread(new ServerTimeSynchronizedMessage(serverTimeOffset));
            }

            // Set last, after state and notifications are in place, so released waiters see the
            // final result.
            this.waitHandle.Set();
        }
    }
}

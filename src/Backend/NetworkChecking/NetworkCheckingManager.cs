/*
 * A clock-driven scheduler built in the constructor runs CheckAsync, with
 * AppConfig.ApiCheckingInterval(60) as its interval; each run returns either plain success or a
 * success with a custom delay, which is how connected and other statuses get different periods.
 * RefreshAsync forwards to the scheduler's RunIfScheduled without cancellation. CurrentStatus is
 * replaced, never changed in place, and a message goes out only when the status kind differs from
 * the last one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using PeldaRia.Logging;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using UnityEngine;

namespace Sydenor.Backend.NetworkChecking
{
    /// <summary>
    /// Connected while the API answers. Without a network the status is NotReachable; with a
    /// network whose API does not answer after the configured attempts it is
    /// ReachableNotConnected. A connected API is checked again every ApiCheckingInterval seconds,
    /// any other status every NetworkReachabilityCheckingInterval seconds. Each change is
    /// published as a NetworkStatusChangedMessage.
    /// </summary>
    [UsedImplicitly]
    public class NetworkCheckingManager : INetworkCheckingManager
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(NetworkCheckingManager));

        /// <summary>
        /// Each HTTP attempt is cut off after five seconds, so with three attempts an unresponsive
        /// API takes up to about fifteen seconds to be reported.
        /// </summary>
        private static readonly TimeSpan AttemptTimeout = TimeSpan.FromSeconds(5);

        private readonly IApiCheckingService apiCheckingService;
        private readonly IEventAggregator messenger;
        private readonly SchedulePolicyAsync scheduler;

        public NetworkCheckingManager(IApiCheckingService apiCheckingService, IEventAggregator messenger)
        {
            this.apiCheckingService = apiCheckingService ?? throw new ArgumentNullException(nameof(apiCheckingService));
            // May be null; status changes are then only logged.
            this.messenger = messenger;
            scheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync(AppConfig.ApiCheckingInterval(60), CheckAsync);
        }

        /// <summary>
        /// Starts as NotInitialized, which CheckAsync never produces, so the first completed check
        /// always logs and publishes a change.
        /// </summary>
        public NetworkCheckingStatus CurrentStatus { get; private set; } = new NetworkCheckingStatus(NetworkCheckingStatusType.NotInitialized);

        public Task RefreshAsync()
        {
            return scheduler.RunIfScheduled(CancellationToken.None);
        }

        private async Task<ScheduledActionResult> CheckAsync(CancellationToken token)
        {
            var status = NetworkCheckingStatusType.NotReachable;
            // With no network at all the API is not contacted.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                status = await CheckApiAsync(token).ConfigureAwait(false)
                    ? NetworkCheckingStatusType.Connected
                    : NetworkCheckingStatusType.ReachableNotConnected;
            }

            if (status != CurrentStatus.Status)
            {
                log.Info($"Network status: {CurrentStatus} -> {status}");
                CurrentStatus = new NetworkCheckingStatus(status);
                // Published on the thread that finished the check; after ConfigureAwait(false)
                // this can be a thread-pool thread, so handlers cannot assume the main thread.
                messenger?.PublishOnCurrentThread(new NetworkStatusChangedMessage(CurrentStatus));
            }

            // Connected keeps the scheduler's own interval; every other status asks for a retry
            // after AppConfig.NetworkReachabilityCheckingInterval(5) seconds.
            return status == NetworkCheckingStatusType.Connected
                ? ScheduledActionResultFactory.Successful
                : ScheduledActionResultFactory.SuccessWithCustomSchedule(AppConfig.NetworkReachabilityCheckingInterval(5));
        }

        private async Task<bool> CheckApiAsync(CancellationToken token)
        {
            // At least one attempt is made even when the setting is zero or negative.
            var attempts = Math.Max(1, AppConfig.NumberOfApiCheckingAttempts(3));
            for (var attempt = 1; attempt <= attempts; attempt++)
            {
                // Attempts run back to back with no pause; the first success ends the loop, and a
                // caller cancellation thrown by the service ends the whole check.
                var result = await apiCheckingService.CheckAsync(AppConfig.ApiUrl, AttemptTimeout, token).ConfigureAwait(false);
                if (result.Type == CheckAttemptResultType.Success)
                {
                    return true;
                }

                if (AppConfig.DebugNetworkChecking)
                {
                    log.Debug($"API check {attempt}/{attempts} of {AppConfig.ApiUrl}: {result.Type} {result.Error?.Message}");
                }
            }

            return false;
        }
    }
}

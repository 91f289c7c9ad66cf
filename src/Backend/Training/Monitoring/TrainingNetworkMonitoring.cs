/*
 * Collects multiplayer session figures from an IMpSessionMonitor and tracks network connectivity
 * from NetworkStatusChangedMessage events, then sends everything as one analytics event. The
 * constructor resolves the clock and network checker from IoC, records the starting connection
 * state and subscribes to the messenger. Each status message reaches NetworkStatusChanged, which
 * counts disconnects and adds up offline time. Send reads both sources and, if the network is
 * still offline, adds the open interval up to now.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Sydenor.Backend.Network.Monitoring;
using Caliburn.Micro;
using LiteNetLib;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.NetworkChecking;

namespace Sydenor.Backend.Training.Monitoring {
    /// <summary>
    /// 	Collect Multiplayer session monitoring info and send it when the activity is done.
    /// </summary>
    public class TrainingNetworkMonitoring : ITrainingNetworkMonitoring, IHandle<NetworkStatusChangedMessage> {
        private const string EventName = "activity_network_event";
        private const string ActivityId = "activity_id"; // Activity GUID

        #region Parameters’ name
        private const string MpSuccessConnectionCount = "mp_success_count"; // Number of the time how many times connection was established
        private const string MpFailedConnectionCount = "mp_failed_count"; // Number of times the connection attempt failed
        private const string MaxLatency = "mp_latency_max"; // Max latency (ms)
        private const string AvgLatency = "mp_latency_avg"; // Average latency (ms)
        private const string DisconnectReasons = "mp_disconnect_reasons"; // e.g. ConnectionFailed:10,RemoteConnectionClose:2

        private const string MpOfflineTime = "mp_offline_time_second"; // Total time of disconnected connection
        private const string DisconnectNetCount = "network_disconnect_count"; // Number of network disconnects
        private const string NetworkOfflineTime = "network_offline_time_second"; // Offline time at the network level
        #endregion Parameters’ name

        #region Private Variables
        private readonly IAnalyticEventDataCollector eventDataCollector;
        private readonly IMpSessionMonitor mpSessionMonitor;
        private readonly IClock clock;

        /// <summary>
        /// Counts only changes from connected to disconnected. Starting offline is not counted.
        /// </summary>
        private int disconnectNetCount;

        private bool connected;
        /// <summary>
        /// Turns true once the network has been connected at any point, whether at construction or
        /// through a message. It decides whether the offline time is reported at all.
        /// </summary>
        private bool wasConnected;
        private TimeSpan sumOfflineTime = TimeSpan.Zero;
        /// <summary>
        /// The start of the current offline interval. It is meaningful only while connected is
        /// false.
        /// </summary>
        private TimeSpan disconnectionTime = TimeSpan.Zero;
        #endregion Private Variables

        #region Constructor
        public TrainingNetworkMonitoring(IAnalyticEventManager analyticEventManager, IEventAggregator messenger, IMpSessionMonitor mpSessionMonitor) {
            clock = IoC.Get<IClock>();
            if (clock == null) {
                throw new ArgumentException("IClock is null in TrainingNetworkMonitoring.");
            }

            INetworkCheckingManager networkCheckingManager = IoC.Get<INetworkCheckingManager>();
            if (networkCheckingManager == null) {
                throw new ArgumentException("NetworkCheckingManager is null in TrainingNetworkMonitoring.");
            }
            this.mpSessionMonitor = mpSessionMonitor ?? throw new ArgumentException("IMpSessionMonitor is null in TrainingNetworkMonitoring.");

            eventDataCollector = analyticEventManager?.CreateEventDataCollector(EventName) ?? throw new ArgumentNullException(nameof(analyticEventManager));

            // If the network is already offline here, offline time is counted from construction.
            this.connected = networkCheckingManager.CurrentStatus.IsNetworkConnected;
            if (!this.connected) disconnectionTime = clock.Now;
            this.wasConnected = networkCheckingManager.CurrentStatus.IsNetworkConnected;

            // Status messages are handled on the UI thread.
            messenger.SubscribeBeginOnUIThread(this);
        }
        #endregion Constructor

        #region Public Methods
        public void Send(Guid activityId) {
            eventDataCollector.WithParameterValue(ActivityId, activityId.ToString()); // Activity guid
            eventDataCollector.WithParameterValue(MpSuccessConnectionCount, mpSessionMonitor.SuccessfulConnectCount);
            eventDataCollector.WithParameterValue(MpFailedConnectionCount, mpSessionMonitor.DisconnectCount);

            // -1 marks that no multiplayer connection was ever made.
            if (mpSessionMonitor.SuccessfulConnectCount == 0) { // It has never established success connected to MP server.
                eventDataCollector.WithParameterValue(MpOfflineTime, -1);
            } else {
                eventDataCollector.WithParameterValue(MpOfflineTime, mpSessionMonitor.TotalOfflineTime.TotalSeconds);
            }
            
            eventDataCollector.WithParameterValue(MaxLatency, mpSessionMonitor.MaxLatency);
            eventDataCollector.WithParameterValue(AvgLatency, mpSessionMonitor.AvgLatency);

            var reasons = DisconnectReasonsForAnalytics(mpSessionMonitor.DisconnectReasons);
            // An empty string means there were no reasons, so the parameter is left out.
            if (!string.IsNullOrEmpty(reasons)) {
                eventDataCollector.WithParameterValue(DisconnectReasons, reasons);
            }

            eventDataCollector.WithParameterValue(DisconnectNetCount, disconnectNetCount);
            // -1 marks that the network was never connected during the activity.
            if (!wasConnected) {
                eventDataCollector.WithParameterValue(NetworkOfflineTime, -1);
            } else {
                // Example: offline since 10 s, Send at 25 s, and 5 s summed before gives 20 s.
                if (!connected) sumOfflineTime = sumOfflineTime.Add(clock.Now - disconnectionTime);
                eventDataCollector.WithParameterValue(NetworkOfflineTime, sumOfflineTime.TotalSeconds);
            }

            eventDataCollector.SendAsync();
        }
        #endregion Public Methods

        #region Internal
        /// <summary>
        /// A change from online to offline counts a disconnect and starts the timer. A change from
        /// offline to online adds the elapsed time. A repeated status in the same direction changes
        /// no count.
        /// </summary>
        internal void NetworkStatusChanged(NetworkStatusChangedMessage message) {
            if (!message.Status.IsNetworkConnected) {
                if (connected) {
                    disconnectNetCount++;
                    disconnectionTime = clock.Now;
                }
            } else if (!connected) {
                sumOfflineTime = sumOfflineTime.Add(clock.Now - disconnectionTime);
            }
            this.connected = message.Status.IsNetworkConnected;
            if (connected) wasConnected = true;
        }
        #endregion Internal

        #region Private
        internal static string DisconnectReasonsForAnalytics(Dictionary<DisconnectReason, int> disconnectReasons) {
            // Example: {ConnectionFailed:10, RemoteConnectionClose:2} gives
            // "ConnectionFailed:10,RemoteConnectionClose:2," and the trailing comma is then
            // removed. An empty dictionary gives an empty string, and entries keep the
            // dictionary's enumeration order.
            var str = disconnectReasons.Aggregate(string.Empty, (current, kv) => current + $"{Enum.GetName(typeof(DisconnectReason), kv.Key)}:{kv.Value},");
            if (str.EndsWith(",")) str = str.Remove(str.Length - 1);
            return str;
        }
        #endregion Private

        #region Explicit Interface Methods
        #region IHandle<NetworkStatusChangedMessage>
        /// <summary>
        /// Messenger entry point that forwards to the testable internal method.
        /// </summary>
        void IHandle<NetworkStatusChangedMessage>.Handle(NetworkStatusChangedMessage message) {
            NetworkStatusChanged(message);
        }
        #endregion
        #endregion Explicit Interface Methods
    }
}

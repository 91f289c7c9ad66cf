/*
 * Keeps the single ANT_Device and a channel array indexed by slot, where the slot number is the
 * ChannelConfiguration's UserChannel. The device, the array and the scan channel are only read or
 * changed under the sync lock. Disposing channels and raising events happen after the lock is
 * released. Every event and every deferred callback is posted with Execute.BeginOnUIThread, so
 * subscribers run on the UI thread. Callers hold on to the ChannelConfiguration a connect returns
 * and pass it back for writes and release. A stale config matches no slot and is ignored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using ANT_Managed_Library;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ant.HwInterface.Win
{
    /// <summary>
    /// IAntHwInterface over the Windows ANT library. Slot 0 of the stick is kept for the scan
    /// channel, the other slots take one device channel each. Responses and write results arrive
    /// on the library's threads and are handed on on the UI thread. A stick that is pulled out
    /// (the library's critical serial error) makes the state Unavailable; while there is no stick,
    /// opening one is tried again every ReopenPeriod, and one plugged in makes it Ready.
    /// </summary>
    public class WinAntHwInterface : IAntHwInterface
    {
        private const byte ScanChannelSlot = 0;
        /// <summary>
        /// Passed to enableRxExtendedMessages as its wait time when the stick is opened.
        /// </summary>
        private const uint ResponseWaitTime = 500;
        private static readonly TimeSpan ReopenPeriod = TimeSpan.FromSeconds(1);

        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(WinAntHwInterface));

        private readonly object sync = new object();
        private ANT_Device device;
        /// <summary>
        /// Empty until a stick is opened; its length is the stick's channel count, and a null entry
        /// is a free slot.
        /// </summary>
        private BaseAntChannel[] channels = new BaseAntChannel[0];
        private ScanChannel scanChannel;
        private bool disposed;
        /// <summary>
        /// Created with no due time, so it only fires after Open or OnSerialError calls Change on
        /// it.
        /// </summary>
        private readonly Timer reopenTimer;

        public WinAntHwInterface()
        {
            // The timer callback runs on a thread-pool thread, so Open takes the lock like every
            // other entry point.
            reopenTimer = new Timer(_ => Open());
            // When no stick is present, Open sets Unavailable directly, so constructing without a
            // stick raises no state event.
            Open();
        }

        public AntState AntState { get; private set; }

        public event AntStateChangedHandler AntStateChangedEvent;

        public event ChannelResponseHandler ChannelResponseEvent;

        public bool IsScanning => scanChannel != null;

        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugAntAdapter;

        public AntChannelId GetChannelId(string address)
        {
            return AntChannelId.FromAddress(address);
        }

        public ChannelConfiguration ConnectChannel(AntChannelId channelId, ChannelConnectedCallback callback)
        {
            ChannelConfiguration config = null;
            lock (sync)
            {
                // Connecting needs an open stick, a non-null id and a Ready-type state; in every
                // other case config stays null and the failure path runs.
                if (device != null && channelId != null && (AntState == AntState.Ready || AntState == AntState.ReadyNoChannelAvailable))
                {
                    var slot = FindFreeSlot();
                    if (slot < 0)
                    {
                        log.Warn($"No free ANT channel for {channelId}");
                    }
                    else
                    {
                        try
                        {
                            var channel = new DeviceChannel(device, ChannelConfiguration.ForDevice((byte)slot, channelId));
                            channel.ChannelResponseEvent += OnChannelResponse;
                            channels[slot] = channel;
                            config = channel.Config;
                        }
                        catch (ANT_Exception e)
                        {
                            log.Warn($"Unable to open channel for {channelId}: {e.Message}");
                        }
                    }
                }
            }

            if (config == null)
            {
                // The state only changes to ReadyNoChannelAvailable when the failure came from
                // having no free slot, not from a library error.
                if (AntState == AntState.Ready && FindFreeSlot() < 0)
                {
                    SetState(AntState.ReadyNoChannelAvailable);
                }

                // Reported later, so a caller that retries from the callback does not recurse.
                Execute.BeginOnUIThread(() => callback?.Invoke(this, null));
                return null;
            }

            if (Debug) log.Debug($"Channel opened: {config}");
            // Success is reported synchronously, before the config is returned to the caller;
            // failure is always reported later with a null id.
            callback?.Invoke(this, channelId);
            return config;
        }

        public void ReleaseChannel(ChannelConfiguration config)
        {
            if (config == null)
            {
                return;
            }

            BaseAntChannel channel;
            lock (sync)
            {
                // The bounds check and the reference comparison make a config from an earlier
                // channel or stick release nothing, even if another channel now holds that slot.
                channel = config.UserChannel < channels.Length ? channels[config.UserChannel] : null;
                if (channel == null || channel.Config != config)
                {
                    return;
                }

                channels[config.UserChannel] = null;
            }

            channel.ChannelResponseEvent -= OnChannelResponse;
            channel.Dispose();
            if (Debug) log.Debug($"Channel released: {config}");

            // One slot was just freed, so a stick marked as full becomes Ready again.
            if (AntState == AntState.ReadyNoChannelAvailable)
            {
                SetState(AntState.Ready);
            }
        }

        /// <summary>
        /// True only means the send was started; the outcome arrives through the callback on the UI
        /// thread. False means no callback will ever run.
        /// </summary>
        public bool WriteData(ChannelConfiguration config, byte[] data, WriteDataCallback callback)
        {
            if (config == null || data == null)
            {
                return false;
            }

            DeviceChannel channel;
            lock (sync)
            {
                channel = config.UserChannel < channels.Length ? channels[config.UserChannel] as DeviceChannel : null;
            }

            if (channel == null || channel.Config != config)
            {
                return false;
            }

            // The library blocks until the device acknowledges, so the send runs off the caller's
            // thread.
            Task.Run(() =>
            {
                bool success;
                try
                {
                    success = channel.SendAcknowledged(data);
                }
                catch (Exception e)
                {
                    log.Warn(e, $"Write on {config.ChannelId} failed: {e.Message}");
                    success = false;
                }

                Execute.BeginOnUIThread(() => callback?.Invoke(this, config, success));
            });
            return true;
        }

        public bool StartScan()
        {
            lock (sync)
            {
                // ReadyNoChannelAvailable still allows a scan, because the scan channel has its
                // own reserved slot.
                if (device == null || AntState == AntState.Unavailable || AntState == AntState.NotReady)
                {
                    return false;
                }

                if (scanChannel != null)
                {
                    // A second StartScan while scanning is a no-op that reports success.
                    return true;
                }

                try
                {
                    scanChannel = new ScanChannel(device, ChannelConfiguration.ForScan(ScanChannelSlot));
                    scanChannel.ChannelResponseEvent += OnChannelResponse;
                    // Taking slot 0 here is why FindFreeSlot starts its search at slot 1.
                    channels[ScanChannelSlot] = scanChannel;
                }
                catch (ANT_Exception e)
                {
                    log.Warn("Unable to start ANT scan: " + e.Message);
                    scanChannel = null;
                    return false;
                }
            }

            if (Debug) log.Debug("Scan started");
            return true;
        }

        public void StopScan()
        {
            ScanChannel channel;
            lock (sync)
            {
                // The field is cleared under the lock, so only one caller gets a non-null channel
                // to dispose even if two calls race.
                channel = scanChannel;
                scanChannel = null;
                if (channel != null)
                {
                    channels[ScanChannelSlot] = null;
                }
            }

            if (channel == null)
            {
                return;
            }

            channel.ChannelResponseEvent -= OnChannelResponse;
            channel.Dispose();
            if (Debug) log.Debug("Scan stopped");
        }

        /// <summary>
        /// The timer is disposed first so no reopen can start while channels and the device are
        /// torn down. The final Unavailable state is the one event this raises.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            reopenTimer.Dispose();
            StopScan();
            lock (sync)
            {
                for (var i = 0; i < channels.Length; i++)
                {
                    channels[i]?.Dispose();
                    channels[i] = null;
                }

                device?.Dispose();
                device = null;
            }

            SetState(AntState.Unavailable);
        }

        /// <summary>
        /// Does nothing once disposed or while a stick is open. Because the timer is one-shot, each
        /// failed attempt schedules exactly one more try, which makes one try per ReopenPeriod
        /// until a stick is found.
        /// </summary>
        private void Open()
        {
            lock (sync)
            {
                if (disposed || device != null)
                {
                    return;
                }

                try
                {
                    device = new ANT_Device();
                    device.serialError += OnSerialError;
                    device.enableRxExtendedMessages(true, ResponseWaitTime);
                    // The array is rebuilt for each stick, so the number of slots follows the
                    // stick that is plugged in.
                    channels = new BaseAntChannel[device.getNumChannels()];
                    log.Info($"ANT stick opened with {channels.Length} channels");
                }
                catch (ANT_Exception e)
                {
                    log.Info("No ANT stick: " + e.Message);
                    device = null;
                    AntState = AntState.Unavailable;
                    reopenTimer.Change(ReopenPeriod, Timeout.InfiniteTimeSpan);
                    return;
                }
            }

            SetState(AntState.Ready);
        }

        private void OnSerialError(ANT_Device sender, ANT_Device.serialErrorCode error, bool isCritical)
        {
            log.Warn($"ANT stick error: {error}");
            if (!isCritical)
            {
                return;
            }

            // StopScan runs before taking the lock; it takes the lock itself and disposes the scan
            // channel outside it.
            StopScan();
            lock (sync)
            {
                // An error from a stick that was already replaced or closed is ignored.
                if (device != sender)
                {
                    return;
                }

                for (var i = 0; i < channels.Length; i++)
                {
                    channels[i]?.Dispose();
                    channels[i] = null;
                }

                device.serialError -= OnSerialError;
                device.Dispose();
                device = null;
                // Arms the reopen timer, so plugging in the stick again is picked up by Open.
                reopenTimer.Change(ReopenPeriod, Timeout.InfiniteTimeSpan);
            }

            SetState(AntState.Unavailable);
        }

        /// <summary>
        /// -1 when every device slot is taken.
        /// </summary>
        private int FindFreeSlot()
        {
            lock (sync)
            {
                for (var i = ScanChannelSlot + 1; i < channels.Length; i++)
                {
                    if (channels[i] == null)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        private void SetState(AntState state)
        {
            // Repeated states raise no event, so subscribers only see real changes.
            if (AntState == state)
            {
                return;
            }

            AntState = state;
            log.Info($"ANT state: {state}");
            // The new value is captured by the lambda, so a subscriber sees the state that was set
            // even if another change follows before the post runs.
            Execute.BeginOnUIThread(() => AntStateChangedEvent?.Invoke(this, state));
        }

        private void OnChannelResponse(AntChannelId channelId, AntResponse response)
        {
            if (channelId == null)
            {
                return;
            }

            Execute.BeginOnUIThread(() =>
            {
                // Checked when the posted action runs, so responses queued before Dispose are
                // dropped rather than delivered afterwards.
                if (!disposed)
                {
                    ChannelResponseEvent?.Invoke(this, channelId, response);
                }
            });
        }
    }
}

/*
 * Runs the scan-and-connect sequence as a small state machine driven by a timer. Every StepPeriod
 * the timer posts Step to the UI thread, and Step advances according to Progress: Scan, then
 * ConnectPower, then ConnectOther. Sources are assigned only through DeviceSetManager.SetSource.
 * Dispose stops the timer and the scan, removes the subscriptions and releases devices the set no
 * longer uses. Analytics is optional, and every call to it tolerates null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Autoscan
{
    /// <summary>
    /// Finds and sets the sources of the active device set in one go: it scans for ScanTime,
    /// connects the best power source (a controllable trainer first), then connects a device for
    /// each source still empty (heart rate, cadence). A device that does not connect within
    /// ConnectTimeout is reported as failed and the next one is tried. Progress tells the phase;
    /// the completed action runs once on the UI thread when done. Cancel stops it without it.
    /// </summary>
    public class AutoscanController : IDisposable
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(AutoscanController));
        /// <summary>
        /// Timeouts are only checked at this granularity, so an 8 s ScanTime ends on the first step
        /// at or after 8 s.
        /// </summary>
        private static readonly TimeSpan StepPeriod = TimeSpan.FromMilliseconds(250);

        private readonly Action completed;
        private readonly DeviceSetManager deviceSetManager;
        private readonly IAutoscanAnalytics analytics;
        private readonly BaseDeviceAdapter adapter;
        /// <summary>
        /// Filled once when the scan ends, with controllable trainers first; each dequeued entry is
        /// tried in turn.
        /// </summary>
        private readonly Queue<DeviceInfo> powerCandidates = new Queue<DeviceInfo>();
        /// <summary>
        /// Devices created for the remaining sources, each with the source type it is meant for and
        /// the time its connect wait started.
        /// </summary>
        private readonly List<(DeviceSourceType type, BaseDevice device, TimeSpan since)> pendingOthers =
            new List<(DeviceSourceType, BaseDevice, TimeSpan)>();
        /// <summary>
        /// The power candidate being connected now; its samples feed the analytics while it is
        /// subscribed.
        /// </summary>
        private BaseDevice powerDevice;
        private TimeSpan phaseStart;
        private Timer timer;

        public AutoscanController(Action completed, AutoscanStartFromType from)
            : this(completed, from, IoC.Get<DeviceSetManager>(), IoC.Get<IAutoscanAnalytics>())
        {
        }

        public AutoscanController(Action completed, AutoscanStartFromType from, DeviceSetManager deviceSetManager, IAutoscanAnalytics analytics)
        {
            this.completed = completed;
            this.deviceSetManager = deviceSetManager ?? throw new ArgumentNullException(nameof(deviceSetManager));
            this.analytics = analytics;
            adapter = deviceSetManager.DeviceAdapter;

            // Analytics gets only the interfaces that are On at the start.
            analytics?.StartDeviceScan(from, adapter.Interfaces.Where(i => adapter.GetState(i) == DeviceAdapterState.On).ToList());
            adapter.DeviceFound += DeviceFound;
            // A failed start is only logged; the Scan phase still waits ScanTime and then works
            // with whatever FoundDevices holds.
            if (!adapter.StartScan())
            {
                log.Warn("Autoscan: scan did not start");
            }

            Progress = AutoscanProgress.Scan;
            phaseStart = Clock.Now;
            // The timer callback runs on a thread-pool thread; posting Step keeps all controller
            // state on the UI thread.
            timer = new Timer(_ => Execute.BeginOnUIThread(Step), null, StepPeriod, StepPeriod);
        }

        /// <summary>
        /// Static, so a change affects every controller created afterwards.
        /// </summary>
        public static TimeSpan ScanTime { get; set; } = TimeSpan.FromSeconds(8);

        public static TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(15);

        public AutoscanProgress Progress { get; private set; }

        public bool Disposed { get; private set; }

        public void Cancel()
        {
            if (Disposed)
            {
                return;
            }

            log.Info("Autoscan cancelled");
            analytics?.Cancel();
            Dispose();
        }

        /// <summary>
        /// Completed is not invoked here; only Done calls it, so a Cancel ends the run without
        /// completing it.
        /// </summary>
        public void Dispose()
        {
            if (Disposed)
            {
                return;
            }

            Disposed = true;
            timer?.Dispose();
            timer = null;
            adapter.DeviceFound -= DeviceFound;
            adapter.StopScan();
            if (powerDevice != null)
            {
                powerDevice.SampleChanged -= PowerSampleChanged;
            }

            deviceSetManager.ReleaseRemovedDevices();
        }

        private BaseDeviceSet DeviceSet => deviceSetManager.DeviceSet;

        private DeviceSourceType PowerType => DeviceSet is RunDeviceSet ? DeviceSourceType.RunningSpeed : DeviceSourceType.CyclingPower;

        private DeviceSourceType ControllableType =>
            DeviceSet is RunDeviceSet ? DeviceSourceType.RunningControllable : DeviceSourceType.CyclingControllable;

        private void DeviceFound(object sender, DeviceInfo info)
        {
            analytics?.AddAvailableDevice(info);
        }

        private void Step()
        {
            // A Step posted before Dispose can still run afterwards, so it must stop here.
            if (Disposed)
            {
                return;
            }

            switch (Progress)
            {
                // None is handled like Scan.
                case AutoscanProgress.None:
                case AutoscanProgress.Scan:
                    if (Clock.Now - phaseStart >= ScanTime)
                    {
                        StartConnectPower();
                    }

                    break;
                case AutoscanProgress.ConnectPower:
                    StepConnectPower();
                    break;
                case AutoscanProgress.ConnectOther:
                    StepConnectOther();
                    break;
            }
        }

        private void StartConnectPower()
        {
            // Taken before StopScan, so the list reflects everything heard during the scan.
            var found = adapter.FoundDevices.ToList();
            adapter.StopScan();
            log.Info($"Autoscan found: {string.Join("; ", found.Select(f => f.Name))}");

            // OrderByDescending on a bool puts controllable devices first; LINQ ordering is
            // stable, so devices keep their scan order within each group.
            foreach (var info in found.Where(f => f.SupportedSourceTypes.HasFlag(PowerType))
                         .OrderByDescending(f => f.SupportedSourceTypes.HasFlag(ControllableType)))
            {
                powerCandidates.Enqueue(info);
            }

            Progress = AutoscanProgress.ConnectPower;
            NextPowerCandidate();
        }

        private void NextPowerCandidate()
        {
            // The previous candidate is unsubscribed before the next one replaces it.
            if (powerDevice != null)
            {
                powerDevice.SampleChanged -= PowerSampleChanged;
                powerDevice = null;
            }

            while (powerCandidates.Count > 0)
            {
                // CreateDevice can return null (for example for an unsupported device), in which
                // case the next candidate is tried at once.
                powerDevice = adapter.CreateDevice(powerCandidates.Dequeue());
                if (powerDevice != null)
                {
                    powerDevice.SampleChanged += PowerSampleChanged;
                    // Each candidate gets its own full ConnectTimeout from the moment it is
                    // created.
                    phaseStart = Clock.Now;
                    return;
                }
            }

            // Reached when no candidate is left, so the run goes on without a power source.
            StartConnectOther();
        }

        private void StepConnectPower()
        {
            if (powerDevice.ConnectionStatus == DeviceConnectionStatus.Connected)
            {
                log.Info($"Autoscan: {powerDevice} is the {PowerType} source");
                deviceSetManager.SetSource(PowerType, powerDevice);
                // A trainer is also made the controllable source, but only when that role is still
                // empty.
                if (powerDevice.SupportedSourceTypes.HasFlag(ControllableType) && DeviceSet.GetSource(ControllableType) == null)
                {
                    deviceSetManager.SetSource(ControllableType, powerDevice);
                }

                StartConnectOther();
            }
            else if (Clock.Now - phaseStart >= ConnectTimeout)
            {
                log.Info($"Autoscan: {powerDevice} did not connect");
                analytics?.AddFailDevice(powerDevice);
                NextPowerCandidate();
            }
        }

        private void StartConnectOther()
        {
            Progress = AutoscanProgress.ConnectOther;
            // Devices already in the set are excluded, so a device already in a role is not
            // offered again for another source.
            var used = new HashSet<BaseDevice>(DeviceSet.SourceDevices);
            // Power, controllable and CyclingSpeedToPower are left out; only other roles the set
            // supports and that are still empty are filled.
            var others = SingleTypes(DeviceSet.SupportedSourceTypes)
                .Where(t => t != PowerType && t != ControllableType && t != DeviceSourceType.CyclingSpeedToPower && DeviceSet.GetSource(t) == null);

            foreach (var type in others)
            {
                // Picks the first found device that supports the type and is neither already in
                // use nor pending, so one device is never waited on for two roles.
                var info = adapter.FoundDevices.FirstOrDefault(f => f.SupportedSourceTypes.HasFlag(type) &&
                                                                    !used.Any(d => d.DeviceInfo.Equals(f)) &&
                                                                    pendingOthers.All(p => !p.device.DeviceInfo.Equals(f)));
                var device = info == null ? null : adapter.CreateDevice(info);
                if (device != null)
                {
                    pendingOthers.Add((type, device, Clock.Now));
                }
            }

            // Runs a step at once; if nothing was pending, Done follows immediately.
            StepConnectOther();
        }

        private void StepConnectOther()
        {
            // Iterates a copy because entries are removed during the loop.
            foreach (var pending in pendingOthers.ToList())
            {
                if (pending.device.ConnectionStatus == DeviceConnectionStatus.Connected)
                {
                    log.Info($"Autoscan: {pending.device} is the {pending.type} source");
                    // The role is checked again because it may have been filled while this device
                    // was connecting.
                    if (DeviceSet.GetSource(pending.type) == null)
                    {
                        deviceSetManager.SetSource(pending.type, pending.device);
                    }

                    pendingOthers.Remove(pending);
                }
                else if (Clock.Now - pending.since >= ConnectTimeout)
                {
                    log.Info($"Autoscan: {pending.device} did not connect");
                    analytics?.AddFailDevice(pending.device);
                    pendingOthers.Remove(pending);
                }
            }

            if (pendingOthers.Count == 0)
            {
                Done();
            }
        }

        /// <summary>
        /// Dispose runs before completed, so the callback sees a stopped controller; the Disposed
        /// guard in Step makes this run at most once.
        /// </summary>
        private void Done()
        {
            log.Info($"Autoscan done: {string.Join("; ", DeviceSet.SourceDevices.Select(d => d.Name))}");
            analytics?.Done(DeviceSet);
            Dispose();
            completed?.Invoke();
        }

        /// <summary>
        /// Only power samples are forwarded, and only from the candidate that is subscribed at the
        /// time.
        /// </summary>
        private void PowerSampleChanged(object sender, TrainingSample sample)
        {
            if (sample.Type == SydenorAttribute.Power)
            {
                analytics?.SetReceivedPower(sample.Value);
            }
        }

        /// <summary>
        /// Splits a flags value into its enum members. Example: HeartRate | CyclingCadence gives
        /// HeartRate and CyclingCadence; None is skipped because HasFlag(None) is always true.
        /// </summary>
        private static IEnumerable<DeviceSourceType> SingleTypes(DeviceSourceType types)
        {
            return Enum.GetValues(typeof(DeviceSourceType)).Cast<DeviceSourceType>()
                .Where(t => t != DeviceSourceType.None && types.HasFlag(t));
        }
    }
}

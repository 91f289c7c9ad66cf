/*
 * Collects the facts of one device autoscan run into a single analytics event and sends it when
 * the run ends. StartDeviceScan records the start time and the context. AddAvailableDevice,
 * AddFailDevice and SetReceivedPower gather state, with devices keyed by address. Cancel or Done
 * then call Finished, which derives elapsed time, device lists, source types and success, sends
 * the event and clears the per-run state. Finished does nothing unless StartDeviceScan has set
 * startedAt first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Device;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Autoscan
{
    [UsedImplicitly]
    public class AutoscanAnalytics : IAutoscanAnalytics
    {
        public const string FinalAssignedSourceType = "final_assigned_source_type";
        public const string FinalAssignedDevices = "final_assigned_device";
        public const string AutoScanAssignedSourceType = "auto_scan_assigned_source_type";
        public const string AvailableConnectionInterface = "available_connection_interface";
        public const string ScannedDevice = "scaned_device";
        public const string FailedConnectedDevices = "failed_connected_devices";
        public const string Successful = "successful";
        public const string ElapsedTime = "elapsed_time";
        public const string CancelledByUser = "cancelled_by_user";
        public const string StartedFrom = "started_from";
        public const string ReceivedPower = "received_power";

        /// <summary>
        /// Every parameter below is written to one collector, created for this event name in the
        /// constructor and kept for the instance's lifetime.
        /// </summary>
        public const string EventName = "device_autoscan_event";
        
        /// <summary>
        /// Values for the received power parameter; it stays "unavailable" until SetReceivedPower
        /// accepts a reading.
        /// </summary>
        public const string ReceivedPowerUnavailable = "unavailable";
        public const string ReceivedPowerZeros = "received-zero";
        public const string ReceivedPowerNonZero = "received-non-zero";
        
        /// <summary>
        /// Keyed by device address, so a later report for the same address replaces the earlier
        /// DeviceInfo.
        /// </summary>
        private readonly Dictionary<string, DeviceInfo> availableDevices;
        /// <summary>
        /// Holds addresses only; Finished reports a failed device only if its address is also in
        /// availableDevices with a non-empty name.
        /// </summary>
        private readonly HashSet<string> failDevices;

        private readonly IClock clock;

        private readonly IAnalyticEventDataCollector analyticEventDataCollector;

        /// <summary>
        /// Null means no run is in progress, and Finished then returns without sending.
        /// </summary>
        private TimeSpan? startedAt = null;

        /// <summary>
        /// Reset does not touch this, so a non-zero reading carries over into later runs of the
        /// same instance.
        /// </summary>
        private string receivedPower = ReceivedPowerUnavailable;
        
        public AutoscanAnalytics([NotNull] IAnalyticEventManager analyticEventManager, [NotNull] IClock clock)
        {
            if (analyticEventManager == null)
                throw new ArgumentNullException("analyticEventManager");
            this.clock = clock ?? throw new ArgumentNullException("clock");

            // The collector is created once here, not per run.
            this.analyticEventDataCollector = analyticEventManager.CreateEventDataCollector(EventName);
            this.availableDevices = new Dictionary<string, DeviceInfo>();
            this.failDevices = new HashSet<string>();
        }
        

        /// <summary>
        /// Must be called before Cancel or Done, otherwise nothing is sent.
        /// </summary>
        public void StartDeviceScan(AutoscanStartFromType from, IEnumerable<ConnectionInterface> interfaces)
        {
            // clock.Now is a TimeSpan here; Finished subtracts this value from a later reading.
            startedAt = clock.Now;
            // An unknown enum value throws here, before the interface list is recorded.
            analyticEventDataCollector.WithParameterValue(StartedFrom, ConvertToEventValue(from));
            
            // Joined with commas and no spaces, so two interfaces give "a,b" and none gives an
            // empty string.
            string availableConnectionInterface = string.Join(",", interfaces.Select(i => i.ToAnalyticsValue()));
            analyticEventDataCollector.WithParameterValue(AvailableConnectionInterface, availableConnectionInterface);
        }

        public void Cancel()
        {
            analyticEventDataCollector.WithParameterValue(CancelledByUser, true);
            // A null device set makes Finished report failure with empty final assignments.
            Finished(null);
        }

        public void Done(BaseDeviceSet deviceSet)
        {
            analyticEventDataCollector.WithParameterValue(CancelledByUser, false);
            Finished(deviceSet);
        }

        public void AddAvailableDevice(DeviceInfo device)
        {
            // The last report for an address wins.
            if (availableDevices.ContainsKey(device.Address))
            {
                availableDevices[device.Address] = device;
            }
            else
            {
                availableDevices.Add(device.Address, device);
            }
        }

        public void AddFailDevice(BaseDevice device)
        {
            AddFailDevice(device.DeviceInfo);
        }

        public void AddFailDevice(DeviceInfo device)
        {
            // Duplicate failures for the same address are recorded once.
            if (!failDevices.Contains(device.Address))
            {
                failDevices.Add(device.Address);
            }
        }

        /// <summary>
        ///     Raw received power from the power sensor in watts.<br />
        ///     NOTE: In theory this value can be received before hardware belongs to autoscan, so analytics will save
        ///     non-zero value even event series ends after autoscan end.
        /// </summary>
        public void SetReceivedPower(double watts)
        {
            // Once a non-zero reading is seen the value is latched; NaN, infinite and negative
            // readings are ignored and keep the previous value. For example, 0 then 5 then 0 gives
            // "received-non-zero".
            if (receivedPower == ReceivedPowerNonZero || double.IsNaN(watts) || double.IsInfinity(watts) || watts < 0.0)
            {
                return;
            }

            // NOTE: As the final value we interested whether there's non-zero sequence has been received or not, so if
            // we already received non-zero sequence, we no longer need to store that exact sequence so skip it.
            // Also note, that if we don't keep data for the case when multiple sequences were received then there's no 
            // really huge sense to implement some flag like 5 times zero before we met non-zero etc. OTOH multiple 
            // power sensors isn't intended to be used normally (they actually just spam devices log with unnecessary
            // sequences which sometimes register BPM etc.) But it also not serious to overengineer our side for that
            // case just for 1-2 users facing freeze connecting step after the service did. At the same time non-zero
            // flag will just protect us from register that value.
            receivedPower = watts > 0 ? ReceivedPowerNonZero : ReceivedPowerZeros;
        }

        private void Finished(BaseDeviceSet deviceSet)
        {
            // With no start recorded, nothing is sent and the gathered devices are not cleared, so
            // they carry into the next run.
            if (!startedAt.HasValue)
            {
                return;
            }

            // For example, a start at 10 s and a current time of 42.5 s give an elapsed time of
            // 32.5 seconds.
            TimeSpan timeSpan = clock.Now - startedAt.Value;
            analyticEventDataCollector.WithParameterValue(ElapsedTime, timeSpan.TotalSeconds);

            // Copied into a new dictionary so that assigned devices can be removed from it below
            // without changing availableDevices.
            Dictionary<string, DeviceInfo> failedToConnectDevices = availableDevices
                .Where(d => failDevices.Contains(d.Key) && !string.IsNullOrEmpty(d.Value.Name))
                .ToDictionary(p => p.Key, p => p.Value);
            // Devices with a null or empty name are left out of the scanned list.
            analyticEventDataCollector.WithParameterValue(ScannedDevice,
                string.Join(",", availableDevices.Values.Where(d => !string.IsNullOrEmpty(d.Name)).Select(d => d.Name)));

            // Lists the source types that the scanned devices support, not what was finally
            // assigned.
            IEnumerable<string> availableSourceTypes = GetAvailableSourceTypes();
            analyticEventDataCollector.WithParameterValue(AutoScanAssignedSourceType, string.Join(",", availableSourceTypes));
            if (deviceSet == null)
            {
                analyticEventDataCollector.WithParameterValue(FinalAssignedSourceType, string.Empty);
                analyticEventDataCollector.WithParameterValue(FinalAssignedDevices, string.Empty);
                analyticEventDataCollector.WithParameterValue(Successful, false);
            }
            else
            {
                // ORs together every source type each source device is assigned to, starting from
                // None.
                DeviceSourceType deviceSourceType = deviceSet.SourceDevices
                    .Aggregate(DeviceSourceType.None, (type, device) => type | deviceSet.GetSourceTypesDeviceIsAssignedTo(device));
                analyticEventDataCollector.WithParameterValue(FinalAssignedSourceType,
                    string.Join(",", deviceSourceType.GetFlags().Select(e => e.ToAnalyticsValue())));
                analyticEventDataCollector.WithParameterValue(FinalAssignedDevices,
                    string.Join(",", deviceSet.SourceDevices.Select(d => d.Name)));
                // The run counts as successful only if cycling power or running speed was
                // assigned. A set that assigns only other types reports false.
                analyticEventDataCollector.WithParameterValue(Successful, deviceSourceType.HasFlag(DeviceSourceType.CyclingPower) ||
                                                                          deviceSourceType.HasFlag(DeviceSourceType.RunningSpeed));

                // A device that failed earlier but ended up in the set is not reported as failed.
                deviceSet.SourceDevices.ForEach(d => { failedToConnectDevices.Remove(d.DeviceInfo.Address); });
            }

            // Uses device names, so two failed devices with the same name appear twice.
            analyticEventDataCollector.WithParameterValue(FailedConnectedDevices, string.Join(",", failedToConnectDevices.Select(kv => kv.Value.Name)));

            analyticEventDataCollector.WithParameterValue(ReceivedPower, receivedPower);
            
            // Not awaited, so Reset runs straight away.
            analyticEventDataCollector.SendAsync();
            Reset();
        }

        /// <summary>
        /// Distinct values across all available devices, materialised into a list.
        /// </summary>
        private IEnumerable<string> GetAvailableSourceTypes()
        {
            return availableDevices.Values
                .SelectMany(d => d.SupportedSourceTypes.GetFlags())
                .Select(t => t.ToAnalyticsValue())
                .Distinct()
                .ToList();
        }
        
        /// <summary>
        /// Clears the run marker and the device state; receivedPower is left as it is.
        /// </summary>
        private void Reset()
        {
            startedAt = null;
            availableDevices.Clear();
            failDevices.Clear();
        }

        /// <summary>
        /// Maps the start context to the string sent as the started-from value.
        /// </summary>
        private static string ConvertToEventValue(AutoscanStartFromType startedFrom)
        {
            switch (startedFrom)
            {
                case AutoscanStartFromType.Onboarding:
                    return "ONBOARDING";
                case AutoscanStartFromType.ConnectSensor:
                    return "CONNECT-SENSOR";
                case AutoscanStartFromType.StartTraining:
                    return "START-TRAINING";
                case AutoscanStartFromType.Tutorial:
                    return "TUTORIAL";
                default:
                    // Any value not listed above throws.
                    throw new ArgumentOutOfRangeException("startedFrom", startedFrom, null);
            }
        }
    }
}

/*
 * Combines the platform's hardware adapters behind one adapter. The constructor forwards every
 * child's DeviceFound into this adapter's own found list. Per-device calls are routed by AdapterOf
 * to the first child listing the device's interface, and whole-adapter calls such as scanning,
 * reset and dispose fan out to every child. With the ANT adapter disabled by configuration there
 * are no children, so the state is Unknown, scans start nothing and device calls return null or
 * false.
 */
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.HwInterface.Win;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// The app's device adapter: every hardware adapter of this platform (here ANT through the
    /// Windows ANT library, unless DisableAntAdapter is set) behind one IDeviceAdapter. Each call
    /// goes to the adapter of the device's interface; the general state is On while any adapter is
    /// On.
    /// </summary>
    public class MainDeviceAdapter : BaseDeviceAdapter
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(MainDeviceAdapter));

        private readonly List<BaseDeviceAdapter> adapters;

        public MainDeviceAdapter(IEventAggregator messenger, IDeviceEnvironment environment)
            : this(messenger, CreateAdapters(messenger, environment))
        {
        }

        internal MainDeviceAdapter(IEventAggregator messenger, params BaseDeviceAdapter[] adapters) : base(messenger)
        {
            this.adapters = adapters.ToList();
            foreach (var adapter in this.adapters)
            {
                // Every device a child finds is reported as found by this adapter too, so
                // listeners need to subscribe only here.
                adapter.DeviceFound += (sender, info) => ReportFoundDevice(info);
            }

            log.Info($"Device adapters: {string.Join(", ", this.adapters.Select(a => $"{a.GetType().Name} {a.State}"))}");
        }

        public override IEnumerable<ConnectionInterface> Interfaces => adapters.SelectMany(a => a.Interfaces).Distinct().ToList();

        public override DeviceAdapterState State
        {
            get
            {
                if (IsDisposed)
                {
                    return DeviceAdapterState.Disposed;
                }

                // Precedence is On, then NotReady, then Unavailable, else Unknown: children in
                // Unavailable and NotReady give NotReady, and no children give Unknown.
                var states = adapters.Select(a => a.State).ToList();
                if (states.Contains(DeviceAdapterState.On))
                {
                    return DeviceAdapterState.On;
                }

                if (states.Contains(DeviceAdapterState.NotReady))
                {
                    return DeviceAdapterState.NotReady;
                }

                return states.Contains(DeviceAdapterState.Unavailable) ? DeviceAdapterState.Unavailable : DeviceAdapterState.Unknown;
            }
        }

        public override bool IsScanning => adapters.Any(a => a.IsScanning);

        public override DeviceAdapterState GetState(ConnectionInterface connectionInterface)
        {
            // An interface no child handles reports Unknown.
            return AdapterOf(connectionInterface)?.GetState(connectionInterface) ?? DeviceAdapterState.Unknown;
        }

        /// <summary>
        /// Starts every adapter that is On; true when any of them started.
        /// </summary>
        public override bool StartScan()
        {
            // Found devices are cleared first, so only devices reported during this scan remain.
            ClearFoundDevices();
            var started = false;
            foreach (var adapter in adapters.Where(a => a.State == DeviceAdapterState.On))
            {
                // The non-short-circuit OR runs StartScan on every On child, even after one has
                // already succeeded.
                started |= adapter.StartScan();
            }

            return started;
        }

        public override void StopScan()
        {
            adapters.ForEach(a => a.StopScan());
        }

        public override bool IsDeviceCreated(DeviceInfo deviceInfo)
        {
            return deviceInfo != null && (AdapterOf(deviceInfo.Interface)?.IsDeviceCreated(deviceInfo) ?? false);
        }

        public override BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            // Null, disposed or unrouted requests yield null; otherwise the child's own
            // CreateDevice runs, not DoCreateDevice.
            return deviceInfo == null || IsDisposed ? null : AdapterOf(deviceInfo.Interface)?.CreateDevice(deviceInfo);
        }

        public override bool ReleaseDevice(BaseDevice device)
        {
            return device != null && (AdapterOf(device.DeviceInfo.Interface)?.ReleaseDevice(device) ?? false);
        }

        public override IEnumerable<BaseDevice> GetDevices()
        {
            return adapters.SelectMany(a => a.GetDevices()).ToList();
        }

        public override void Reset()
        {
            adapters.ForEach(a => a.Reset());
            // Found devices are cleared after the children reset, so the list starts empty.
            ClearFoundDevices();
        }

        public override SignalStrength SignalStrength(string deviceAddress)
        {
            // Asks children in order and returns the first non-null strength, or null when none
            // knows the address.
            return adapters.Select(a => a.SignalStrength(deviceAddress)).FirstOrDefault(s => s != null);
        }

        protected override BaseDevice DoCreateDevice(DeviceInfo deviceInfo)
        {
            return AdapterOf(deviceInfo.Interface)?.CreateDevice(deviceInfo);
        }

        protected override void DoDispose()
        {
            adapters.ForEach(a => a.Dispose());
        }

        private BaseDeviceAdapter AdapterOf(ConnectionInterface connectionInterface)
        {
            // First match wins when several children list one interface; the result is null when
            // none does.
            return adapters.FirstOrDefault(a => a.Interfaces.Contains(connectionInterface));
        }

        private static BaseDeviceAdapter[] CreateAdapters(IEventAggregator messenger, IDeviceEnvironment environment)
        {
            if (AppConfig.DisableAntAdapter)
            {
                log.Info("ANT adapter disabled by configuration");
                // With no children, every fan-out does nothing and every routed call finds no
                // adapter.
                return new BaseDeviceAdapter[0];
            }

            return new BaseDeviceAdapter[] { new AntDeviceAdapter(new WinAntHwInterface(), environment, messenger) };
        }
    }
}

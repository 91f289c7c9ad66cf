using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Keeps the devices an adapter made (one per device address) and the devices its scans
    /// found. DeviceFound is raised when a scan finds a device or learns more about it (its name
    /// and maker), with the newest descriptor.
    /// </summary>
    public abstract class BaseDeviceAdapter : IDeviceAdapter
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(BaseDeviceAdapter));

        private readonly Dictionary<DeviceInfo, BaseDevice> devices = new Dictionary<DeviceInfo, BaseDevice>();
        private readonly Dictionary<DeviceInfo, DeviceInfo> foundDevices = new Dictionary<DeviceInfo, DeviceInfo>();

        protected BaseDeviceAdapter(IEventAggregator messenger)
        {
            Messenger = messenger;
        }

        public event EventHandler<DeviceInfo> DeviceFound;

        public abstract IEnumerable<ConnectionInterface> Interfaces { get; }

        public abstract DeviceAdapterState State { get; }

        public abstract bool IsScanning { get; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The devices found since the last StartScan, with their newest descriptors.
        /// </summary>
        public virtual IEnumerable<DeviceInfo> FoundDevices
        {
            get
            {
                lock (foundDevices)
                {
                    return foundDevices.Values.ToList();
                }
            }
        }

        protected IEventAggregator Messenger { get; }

        public virtual DeviceAdapterState GetState(ConnectionInterface connectionInterface)
        {
            return Interfaces.Contains(connectionInterface) ? State : DeviceAdapterState.Unknown;
        }

        public abstract bool StartScan();

        public abstract void StopScan();

        public virtual bool IsDeviceCreated(DeviceInfo deviceInfo)
        {
            return deviceInfo != null && devices.ContainsKey(deviceInfo);
        }

        /// <summary>
        /// The device made earlier for the descriptor's address, or a new one made from the newest
        /// descriptor known for it. Null for an interface this adapter does not serve.
        /// </summary>
        public virtual BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            if (deviceInfo == null || IsDisposed || !Interfaces.Contains(deviceInfo.Interface))
            {
                return null;
            }

            if (devices.TryGetValue(deviceInfo, out var existing))
            {
                return existing;
            }

            DeviceInfo found;
            lock (foundDevices)
            {
                found = foundDevices.TryGetValue(deviceInfo, out var info) ? info : deviceInfo;
            }

            BaseDevice device;
            try
            {
                device = DoCreateDevice(found);
            }
            catch (Exception e)
            {
                log.Warn(e, $"Unable to create device {deviceInfo}: {e.Message}");
                return null;
            }

            if (device != null)
            {
                devices[deviceInfo] = device;
                log.Info($"Device created: {device}");
            }

            return device;
        }

        public virtual bool ReleaseDevice(BaseDevice device)
        {
            if (device == null || !devices.TryGetValue(device.DeviceInfo, out var known) || !ReferenceEquals(known, device))
            {
                return false;
            }

            devices.Remove(device.DeviceInfo);
            device.Release();
            log.Info($"Device released: {device}");
            return true;
        }

        public virtual IEnumerable<BaseDevice> GetDevices()
        {
            return devices.Values.ToList();
        }

        /// <summary>
        /// Stops scanning, releases every device and forgets the found ones.
        /// </summary>
        public virtual void Reset()
        {
            StopScan();
            foreach (var device in devices.Values.ToList())
            {
                ReleaseDevice(device);
            }

            ClearFoundDevices();
        }

        public virtual SignalStrength SignalStrength(string deviceAddress)
        {
            return null;
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            Reset();
            DoDispose();
            IsDisposed = true;
        }

        protected abstract BaseDevice DoCreateDevice(DeviceInfo deviceInfo);

        protected virtual void DoDispose()
        {
        }

        /// <summary>
        /// Stores the descriptor and raises DeviceFound when the device is new or its
        /// description changed.
        /// </summary>
        protected void ReportFoundDevice(DeviceInfo deviceInfo)
        {
            lock (foundDevices)
            {
                if (foundDevices.TryGetValue(deviceInfo, out var known) && known.Name == deviceInfo.Name &&
                    known.Manufacturer == deviceInfo.Manufacturer && known.SupportedSourceTypes == deviceInfo.SupportedSourceTypes)
                {
                    return;
                }

                foundDevices[deviceInfo] = deviceInfo;
            }

            DeviceFound?.Invoke(this, deviceInfo);
        }

        protected DeviceInfo GetFoundDevice(DeviceInfo deviceInfo)
        {
            lock (foundDevices)
            {
                return foundDevices.TryGetValue(deviceInfo, out var info) ? info : null;
            }
        }

        protected void ClearFoundDevices()
        {
            lock (foundDevices)
            {
                foundDevices.Clear();
            }
        }

        protected void PublishState(ConnectionInterface connectionInterface, DeviceAdapterState state)
        {
            Messenger?.PublishOnUIThread(new DeviceAdapterStateChangedMessage(connectionInterface, state));
        }
    }
}

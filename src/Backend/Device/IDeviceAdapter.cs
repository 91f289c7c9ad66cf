namespace Sydenor.Backend.Device
{
    using System;
    using System.Collections.Generic;


    /// <summary>
    /// Manages discovery and lifetime of devices over one or more connection interfaces; dispose it
    /// when finished.
    /// </summary>
    public interface IDeviceAdapter : IDisposable
    {
        /// <summary>
        /// Collection of all device connection interfaces supported by this adapter.
        /// </summary>
        IEnumerable<ConnectionInterface> Interfaces { get; }

        /// <summary>
        /// Returns the general state of device adapters that is state that is expected to be common for all connection interfaces.
        /// </summary>
        DeviceAdapterState State { get; }

        /// <summary>
        /// Returns current state of the specified connection interface or <c>DeviceAdapterState.Unknown</c>
        /// if the specified connection interface isn't supported by this device adapter.
        /// </summary>
        /// <param name="connectionInterface">Connection interface whose state is to be returned</param>
        /// <returns>Current state of the specified connection interface or <c>DeviceAdapterState.Unknown</c>
        /// if the specified connection interface isn't supported by this device adapter</returns>
        DeviceAdapterState GetState(ConnectionInterface connectionInterface);

        /// <summary>
        /// Starts looking for devices.
        /// </summary>
        /// <returns><c>true</c> if the search has been started successfully, <c>false</c> otherwise</returns>
        bool StartScan();

        /// <summary>
        /// Stops looking for devices (device search must be in progress).
        /// </summary>
        void StopScan();

        /// <summary>
        /// Returns <c>true</c> if the device search is currently in progress, <c>false</c> otherwise.
        /// </summary>
        bool IsScanning { get; }

        /// <summary>
        /// Returns <c>true</c> if the device specified by argument has already been assigned
        /// to this device adapter and so a device created this device descriptor is available,
        /// <c>false</c> if the device descriptor is unknown to this adapter.
        /// </summary>
        /// <param name="deviceInfo">Device descriptor specifying device</param>
        /// <returns><c>true</c> if the device specified by the descriptor is known to this adapter,
        /// <c>false</c> if the device descriptor is unknown</returns>
        bool IsDeviceCreated(DeviceInfo deviceInfo);

        /// <summary>
        /// Creates a new device specified by the device descriptor or returns reference to an already
        /// created device if such a device has already been created by this adapter.
        /// </summary>
        /// <param name="deviceInfo">Device descriptor specifying device</param>
        /// <returns>Reference to the created device or <c>null</c> if the device descriptor unknown</returns>
        BaseDevice CreateDevice(DeviceInfo deviceInfo);

        /// <summary>
        /// Asks the adapter to dispose device specified by argument.
        /// The device must disconnect before being disposed.
        /// </summary>
        /// <param name="device">Reference to a device to be disposed</param>
        /// <returns>
        /// <c>true</c> when device has been successfully marked to be disposed,
        /// <c>false</c> otherwise
        /// </returns>
        bool ReleaseDevice(BaseDevice device);

        /// <summary>
        /// Provides collection of all existing devices.
        /// </summary>
        /// <returns>Collection of all existing devices.</returns>
        IEnumerable<BaseDevice> GetDevices();

        /// <summary>
        /// Returns <c>true</c> whether this adapter has already been disposed, <c>false</c> otherwise.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Resets this adapter to its initial state.
        /// </summary>
        void Reset();

        /// <summary>
        /// Reports signal strength for the device at the given address.
        /// </summary>
        SignalStrength SignalStrength(string deviceAddress);
    }
}

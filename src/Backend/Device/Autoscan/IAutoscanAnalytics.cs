using System.Collections.Generic;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.DeviceSet;

namespace Sydenor.Backend.Device.Autoscan
{
    /// <summary>
    /// Collects what one autoscan saw and sends one analytics event when it is done or cancelled.
    /// </summary>
    public interface IAutoscanAnalytics
    {
        void StartDeviceScan(AutoscanStartFromType from, IEnumerable<ConnectionInterface> interfaces);

        void Cancel();

        void Done(BaseDeviceSet deviceSet);

        void AddAvailableDevice(DeviceInfo device);

        void AddFailDevice(BaseDevice device);

        void SetReceivedPower(double watts);
    }
}

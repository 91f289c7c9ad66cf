using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// One received 8-byte data page of a device of DeviceType; subclasses decode its fields.
    /// </summary>
    public abstract class BasePageValue
    {
        public const int PageLength = 8;

        protected BasePageValue(AntDeviceType deviceType, byte[] data)
        {
            if (data == null || data.Length < PageLength)
            {
                throw new ArgumentException($"Page data must have {PageLength} bytes", nameof(data));
            }

            DeviceType = deviceType;
            RawData = data;
        }

        public AntDeviceType DeviceType { get; }

        public byte[] RawData { get; }

        /// <summary>
        /// What the page says about the last command, as a device command response.
        /// </summary>
        public virtual CommandResponseCode ToDeviceCommandResponseCode() => CommandResponseCode.Success;
    }
}

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// Page of an ANT+ profile whose byte 0 is the page number.
    /// </summary>
    public abstract class BaseAntPlusPageValue : BasePageValue
    {
        protected BaseAntPlusPageValue(AntDeviceType deviceType, byte[] data) : base(deviceType, data)
        {
        }

        public byte Page => RawData[0];
    }
}

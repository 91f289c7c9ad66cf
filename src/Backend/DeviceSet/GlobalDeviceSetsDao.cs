using Sydenor.Backend.Storage;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// Device sets shared by every user of the app (the "global bike" setting).
    /// </summary>
    public class GlobalDeviceSetsDao : BaseDeviceSetsDao
    {
        public GlobalDeviceSetsDao() : base(null)
        {
        }

        protected override string StorageKey => StorageManager.CreateKey("devicesets");
    }
}

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// Where the device sets are saved: per user, or one for the whole app.
    /// </summary>
    public interface IDeviceSetsDao
    {
        /// <summary>
        /// Null when nothing is saved.
        /// </summary>
        DeviceSetData Load();

        void Save(DeviceSetData data);
    }
}

using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Storage under the large data folder, for entries that sit beside big files such as route
    /// videos.
    /// </summary>
    public class LargeFilesStorageManager : StorageManager
    {
        public LargeFilesStorageManager() : base(AppConfig.LargeDataDir)
        {
        }
    }
}

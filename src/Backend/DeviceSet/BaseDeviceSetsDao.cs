using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Storage;
using Sydenor.UI.Device;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// Device sets saved as JSON under one storage key.
    /// </summary>
    public abstract class BaseDeviceSetsDao : BaseDao, IDeviceSetsDao
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(BaseDeviceSetsDao));

        protected BaseDeviceSetsDao(IStorageManager storage) : base(storage)
        {
        }

        protected abstract string StorageKey { get; }

        public DeviceSetData Load()
        {
            return storage.LoadJson<DeviceSetData>(StorageKey);
        }

        public void Save(DeviceSetData data)
        {
            storage.SaveJson(StorageKey, data);
        }

        public override void RemoveAll()
        {
            storage.Delete(StorageKey);
        }

        /// <summary>
        /// Running support (1.1.0): data saved before it has no run set. The run set is added,
        /// with the bike set's heart-rate strap, so a runner keeps the strap paired.
        /// </summary>
        public void TryUpdateTo_1_1_0()
        {
            var data = Load();
            if (data == null || data.RunSources != null)
            {
                return;
            }

            data.RunSources = (data.BikeSources ?? new List<DeviceSourceData>())
                .Where(s => s.SourceType == DeviceSourceType.HeartRate)
                .Select(s => s.Clone())
                .ToList();
            Save(data);
            log.Info($"Device sets under {StorageKey} updated to 1.1.0");
        }
    }
}

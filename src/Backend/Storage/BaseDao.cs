using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Base of the data access objects: they keep their data in the given storage, or in the one
    /// registered in the IoC container when none is given.
    /// </summary>
    public abstract class BaseDao
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(BaseDao));

        protected readonly IStorageManager storage;

        protected BaseDao(IStorageManager storage = null)
        {
            this.storage = storage ?? IoC.Get<IStorageManager>();
        }

        /// <summary>
        /// Deletes every entry this DAO writes.
        /// </summary>
        public abstract void RemoveAll();

        /// <summary>
        /// True when nothing is stored or the stored data belongs to id; data of another id is
        /// logged and moved aside as an error entry.
        /// </summary>
        protected bool CheckId(BaseData data, int id, string key)
        {
            if (data == null)
            {
                return false;
            }

            if (data.Id != id)
            {
                log.Error($"CheckId: wrong Id: {data.Id}, expected: {id}, key: {key}");
                storage.MoveError(key);
                return false;
            }

            return true;
        }
    }
}

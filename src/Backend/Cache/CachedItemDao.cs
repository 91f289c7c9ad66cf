/*
 * Stores and reads cached values as JSON through the storage inherited from BaseDao. Each value
 * sits under a root key built from the type name and, when a user id is given, that user.
 * GetDaoRootKey and GetKey choose between the user-scoped and the shared key form in the same way,
 * so one instance always works in a single key space.
 */
using System.Linq;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using fastJSON;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using PeldaRia;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Cache
{
    public class CachedItemDao<T> : BaseDao , ICachedItemDao<T>
    {
        private readonly string type;

        private readonly int? userId;

        public CachedItemDao(string type, int? userId, IStorageManager storage = null) : base(storage)
        {
            this.type = type;
            this.userId = userId;
        }

        public override void RemoveAll()
        {
            storage.DeleteAll(GetDaoRootKey());
        }

        public void SaveOrUpdate(string id, T value)
        {
            storage.SaveJson(GetKey(id), value);
        }

        public T Get(string id)
        {
            return storage.LoadJson<T>(GetKey(id));
        }

        public bool Exists(string id)
        {
            // Lists the subkeys under the root and compares each one with the raw id, so the cost
            // grows with the number of stored items, while Get and Delete go straight to the full
            // key.
            return storage.GetSubKeys(GetDaoRootKey(), true).Any(i => i == id);
        }

        public void Delete(string id)
        {
            storage.Delete(GetKey(id));
        }

        private string GetDaoRootKey()
        {
            if (userId.HasValue)
            {
                return StorageManager.CreateUserKey(userId.Value, type);
            }

            return StorageManager.CreateKey(type);
        }

        /// <summary>
        /// A null userId gives a key that all users of the same type share, while a value scopes
        /// the key to that user.
        /// </summary>
        private string GetKey(string itemKey)
        {
            if (userId.HasValue)
            {
                return StorageManager.CreateUserKey(userId.Value, type, itemKey);
            }

            return StorageManager.CreateKey(type, itemKey);
        }
    }
}

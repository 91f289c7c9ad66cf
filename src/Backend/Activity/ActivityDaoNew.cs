/*
 * Persists ActivityDataNew records as JSON in per-user storage, one entry per activity, keyed by
 * its LocalId GUID under the user's activitiesNew directory. Load checks that a stored record
 * belongs to this user and repairs a mismatched LocalId in memory. LoadAll and RemoveAll enumerate
 * sub-keys of that directory and skip names that do not parse as GUIDs. The storage object comes
 * from BaseDao.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;

namespace Sydenor.Backend.Activity
{
    public class ActivityDaoNew : BaseDao
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly int userId;

        /// <summary>
        /// The directory key is rebuilt from userId on every access, and every activity key of this
        /// DAO lies beneath it.
        /// </summary>
        private string ActivitiesUserDirectoryKey =>
            StorageManager.CreateUserKey(userId, "activitiesNew");

        private string GetActivityKey(Guid localId) =>
            StorageManager.CreateKey(ActivitiesUserDirectoryKey, localId);

        public int UserId => userId;

        public ActivityDaoNew(int userId)
        {
            this.userId = userId;
        }

        #region Load

        public ActivityDataNew Load(Guid localId)
        {
            string key = GetActivityKey(localId);
            var data = storage.LoadJson<ActivityDataNew>(key);
            if (data == null) return null;
            // A record found under this user's key but owned by another user is moved aside with
            // MoveError and treated as missing, so LoadAll silently leaves it out.
            if (data.User.UserId != userId)
            {
                log.Error($"Load: wrong UserId: {data.User.UserId}, key: {key}");
                storage.MoveError(key);
                return null;
            }

            // A LocalId mismatch is only logged: the returned copy takes the key's GUID, but the
            // stored JSON keeps the old value until the next Save.
            if (data.LocalId != localId)
            {
                log.Error($"Load: wrong LocalId: {data.LocalId}, key: {key}");
                data.LocalId = localId;
            }

            return data;
        }
        #endregion

        #region Save

        public void Save(ActivityDataNew activity)
        {
            if (activity == null) return;

            var localId = activity.LocalId;
            // An empty GUID would send every such activity to one shared key, so the save is
            // refused.
            if (localId == default(Guid))
            {
                log.Error("Cannot save activity without LocalId!");
                return;
            }

            string key = GetActivityKey(localId);
            log.Info($"Saving activity data to local storage -- LocalId: {localId}");
            storage.SaveJson(key, activity, p => p.UseEscapedUnicode = true);
        }

        #endregion

        #region LoadAll

        public List<ActivityDataNew> LoadAll()
        {
            var all = new List<ActivityDataNew>();
            // Sub-key names are treated as GUID strings, and each valid one goes through Load, so
            // the owner check and LocalId repair apply to every listed record.
            var keys = storage.GetSubKeys(ActivitiesUserDirectoryKey, true);
            foreach (var localIdString in keys)
            {
                if (Guid.TryParse(localIdString, out var localId))
                {
                    var data = Load(localId);
                    if (data != null) all.Add(data);
                }
            }

            return all;
        }
        #endregion

        #region Delete

        public void Delete(ActivityDataNew activity)
        {
            if (activity == null) return;

            var localId = activity.LocalId;
            Delete(localId);
        }

        public void Delete(Guid id)
        {
            if (id == default(Guid))
            {
                log.Error("Cannot delete activity without LocalId");
                return;
            }

            string key = GetActivityKey(id);
            storage.Delete(key);
        }

        /// <summary>
        /// Only entries whose names parse as GUIDs are deleted; any other sub-key under the
        /// directory stays.
        /// </summary>
        public override void RemoveAll()
        {
            var keys = storage.GetSubKeys(ActivitiesUserDirectoryKey, true);
            foreach (var localIdString in keys)
            {
                if (Guid.TryParse(localIdString, out var localId))
                {
                    storage.Delete(GetActivityKey(localId));
                }
            }
        }
        #endregion
    }
}

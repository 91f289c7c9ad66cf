/*
 * Keeps one user's activities in local storage as one JSON entry each, under that user's
 * activities key, with the entry's sub-key being the activity's integer local id. Save picks a
 * free id for an activity that has none. Load reads one entry back and refuses entries whose
 * stored UserId differs from this DAO's user. LoadAll and RemoveAll walk the sub-keys of the
 * activities key and skip any that do not parse as integers.
 */
using System.Collections.Generic;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// Stores each activity of the older model as its own JSON entry under the user's
    /// "activities" key, addressed by its local id, which the first save assigns.
    /// </summary>
    public class ActivityDao : BaseDao
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(ActivityDao));

        /// <summary>
        /// The user every key is built under; Load checks each stored entry's UserId against it.
        /// </summary>
        private readonly int userId;

        public ActivityDao(int userId)
        {
            this.userId = userId;
        }

        /// <summary>
        /// Rebuilt on each access; every per-activity key sits below it, which lets LoadAll and
        /// RemoveAll enumerate the entries.
        /// </summary>
        private string ActivitiesUserDirectoryKey => StorageManager.CreateUserKey(userId, "activities");

        private string GetActivityKey(int localId) => StorageManager.CreateKey(ActivitiesUserDirectoryKey, localId);

        /// <summary>
        /// Null when missing or stored for another user (that entry is moved aside).
        /// </summary>
        public ActivityData Load(int localId)
        {
            var key = GetActivityKey(localId);
            var data = storage.LoadJson<ActivityData>(key);
            if (data == null)
            {
                return null;
            }

            if (data.UserId != userId)
            {
                log.Error($"Load: wrong UserId: {data.UserId}, key: {key}");
                storage.MoveError(key);
                return null;
            }

            // The id comes from the key the entry was read from, not from the JSON, so a later
            // Save writes back to the same entry.
            data.LocalId = localId;
            return data;
        }

        /// <summary>
        /// An activity without a local id gets a free one first.
        /// </summary>
        public void Save(ActivityData activity)
        {
            if (activity == null)
            {
                return;
            }

            // Zero or negative means never saved; FindNewKey is given GetActivityKey as the way to
            // turn a candidate id into a key.
            if (activity.LocalId <= 0)
            {
                activity.LocalId = storage.FindNewKey(GetActivityKey);
            }

            log.Info($"Saving activity data to local storage -- LocalId: {activity.LocalId}");
            storage.SaveJson(GetActivityKey(activity.LocalId), activity, p => p.UseEscapedUnicode = true);
        }

        public List<ActivityData> LoadAll()
        {
            var all = new List<ActivityData>();
            // Goes through Load, so entries stored for another user are moved aside and left out
            // instead of being returned.
            foreach (var localIdString in storage.GetSubKeys(ActivitiesUserDirectoryKey, true))
            {
                // A sub-key such as "12" loads the entry with local id 12; a sub-key that is not
                // an integer, such as "abc", is skipped.
                if (int.TryParse(localIdString, out var localId))
                {
                    var data = Load(localId);
                    if (data != null)
                    {
                        all.Add(data);
                    }
                }
            }

            return all;
        }

        public void Delete(ActivityData activity)
        {
            // An activity that was never saved has no entry. LocalId is not reset here, so saving
            // the same object again writes under the same id.
            if (activity == null || activity.LocalId <= 0)
            {
                return;
            }

            storage.Delete(GetActivityKey(activity.LocalId));
        }

        public override void RemoveAll()
        {
            // Deletes exactly the integer-named sub-keys that LoadAll would read, without checking
            // the stored UserId first.
            foreach (var localIdString in storage.GetSubKeys(ActivitiesUserDirectoryKey, true))
            {
                if (int.TryParse(localIdString, out var localId))
                {
                    storage.Delete(GetActivityKey(localId));
                }
            }
        }
    }
}

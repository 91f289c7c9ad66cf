/*
 * Persists a user's career data as JSON through the inherited storage under four keys. The levels
 * tree and the histogram use keys that do not depend on the user. The info record and the
 * achievements use keys inside the user's career directory. Each Save rejects null, and the info
 * and achievement saves stamp a zero id with UserId or throw on any other id. LoadCareerInfoData
 * drops a record whose id fails CheckId, TryReorganize moves an info record from the directory key
 * to its nested key, and RemoveAll deletes all four keys, including the shared ones.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Histogram;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Career
{
    public class CareerDao : BaseDao
    {
        public int UserId { get; }

        public CareerDao(int userId, IStorageManager storageManager = null) : base(storageManager)
        {
            UserId = userId;
        }

        /// <summary>
        /// Per-user directory key; the info and achievement keys are built beneath it, and
        /// TryReorganize reads a record stored directly at this same key.
        /// </summary>
        private string CareerUserDirectoryKey => StorageManager.CreateUserKey(UserId, "career");

        public List<CareerMainLevelData> LoadCareerLevelsTree()
        {
            var result = storage.LoadJson<List<CareerMainLevelData>>(CareerLevelsTreeKey, null);
            return result;
        }

        public void Save(List<CareerMainLevelData> tree)
        {
            if (tree == null)
            {
                throw new ArgumentNullException(nameof(tree));
            }
            
            storage.SaveJson(CareerLevelsTreeKey, tree);
        }
        
        private string CareerInfoDataKey => StorageManager.CreateKey(CareerUserDirectoryKey, "career");

        public CareerInfoData LoadCareerInfoData()
        {
            var result = storage.LoadJson<CareerInfoData>(CareerInfoDataKey, null);
            // A record that fails the id check against UserId is treated as absent, so callers get
            // null instead of another user's data.
            if (!CheckId(result, UserId, CareerInfoDataKey))
            {
                result = null;
            }
            
            return result;
        }

        public void Save(CareerInfoData careerInfo)
        {
            if (careerInfo == null)
            {
                throw new ArgumentNullException(nameof(careerInfo));
            }

            // Zero means the record has no owner yet and is stamped with UserId; for UserId 7, an
            // Id of 0 becomes 7, an Id of 7 saves as is, and an Id of 9 throws.
            if (careerInfo.Id == 0)
            {
                careerInfo.Id = UserId;
            }
            else if (careerInfo.Id != UserId)
            {
                throw new ArgumentException(String.Format("The id {0} of careerInfo does not match local user id {1}", careerInfo.Id, UserId), nameof(careerInfo));
            }

            storage.SaveJson(CareerInfoDataKey, careerInfo);
        }
        
        /// <summary>
        /// Not built from the user directory, so every CareerDao instance reads and writes the same
        /// levels tree, and the histogram key below is shared the same way.
        /// </summary>
        private static string CareerLevelsTreeKey => StorageManager.CreateKey("career", "levels");
        
        private static string CareerHistogramKey => StorageManager.CreateKey("career", "histogram");

        public void Save(CareerHistogramData histogram)
        {
            if (histogram == null)
            {
                throw new ArgumentNullException(nameof(histogram));
            }

            storage.SaveJson(CareerHistogramKey, histogram);
        }

        public CareerHistogramData LoadCareerHistogram()
        {
            return storage.LoadJson<CareerHistogramData>(CareerHistogramKey, null);
        }
        
        private string CareerAchievementsDataKey => StorageManager.CreateKey(CareerUserDirectoryKey, "achievements");
        
        public List<CareerAchievementData> LoadCareerAchievements()
        {
            // The same non-UTC date setting is used in the Save below, so timestamps are written
            // and read back under one convention.
            return storage.LoadJson<List<CareerAchievementData>>(CareerAchievementsDataKey, p => { p.UseUTCDateTime = false; });
        }

        public void Save(List<CareerAchievementData> achievements)
        {
            if (achievements == null)
            {
                throw new ArgumentNullException(nameof(achievements));
            }

            // Ids are stamped in place before anything is written; a mismatch throws partway
            // through, leaving earlier items stamped but nothing saved.
            achievements.ForEach(a =>
            {
                if (a.UserId == 0)
                {
                    a.UserId = UserId;
                }
                else if (a.UserId != UserId)
                {
                    throw new ArgumentException(
                        $"The id {a.UserId} of careerInfo does not match local user id {UserId}", nameof(a));
                }
            });
            
            storage.SaveJson(CareerAchievementsDataKey, achievements, p => { p.UseUTCDateTime = false; });
        }

        public override void RemoveAll()
        {
            storage.Delete(CareerLevelsTreeKey);
            storage.Delete(CareerInfoDataKey);
            storage.Delete(CareerAchievementsDataKey);
            storage.Delete(CareerHistogramKey);
        }

        public void TryReorganize()
        {
            // This is the directory key itself, not the nested CareerInfoDataKey, so a record
            // found here is moved down one level.
            string oldKey = StorageManager.CreateUserKey(UserId, "career");
            var data = storage.LoadJson<CareerInfoData>(oldKey, null);
            if (data == null)
            {
                return;
            }

            // Saving first means the old entry is deleted only after the nested copy is written;
            // if Save throws on an id mismatch, the old entry stays in place.
            Save(data);
            storage.Delete(oldKey);
        }
    }
}

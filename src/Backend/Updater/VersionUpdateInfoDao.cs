/*
 * Stores one global VersionUpdateInfo record as JSON under a fixed key built from "version" and
 * "updateInfo", so all users share it. Save rejects null, and RemoveAll deletes the record;
 * UpdateHelper calls RemoveAll when an update crosses 2.10.0.
 */
using Sydenor.Backend.Storage;

using System;

using static Sydenor.Backend.Storage.StorageManager;

namespace Sydenor.Backend.Updater
{
    public class VersionUpdateInfoDao : BaseDao
    {
        public VersionUpdateInfoDao(IStorageManager storageManager = null) : base(storageManager) { }

        public VersionUpdateInfo Load()
        {
            var storageKey = GetCdnVersionDataKey();
            return storage.LoadJson<VersionUpdateInfo>(storageKey);
        }

        public void Save(VersionUpdateInfo versionInfo)
        {
            if (versionInfo == null) {
                throw new ArgumentNullException(nameof(versionInfo));
            }
            storage.SaveJson(GetCdnVersionDataKey(), versionInfo);
        }

        public override void RemoveAll()
        {
            storage.Delete(GetCdnVersionDataKey());
        }

        private static string GetCdnVersionDataKey()
        {
            return CreateKey("version", "updateInfo");
        }
    }
}

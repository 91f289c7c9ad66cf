/*
 * Configuration for one cache: name, size limit, optional owning user, default item times and the
 * cache directory.
 */
using System;
using System.IO;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Cache.Model
{
    public class SydenorCacheSetup
    {
        public string Name { get; set; }
        public long TotalSize { get; set; }
        public int? UserId { get; set; }

        public bool DependOnUser => UserId.HasValue;

        public TimeSpan ForceRefreshTimeLimit { get; set; } = TimeSpan.FromSeconds(1);

        public TimeSpan DefaultItemLifeTime { get; set; } = TimeSpan.FromHours(1);
        public TimeSpan DefaultItemValidityTime { get; set; } = TimeSpan.FromHours(1);
        public bool Persist { get; set; } = true;

        /// <summary>
        /// Without a user, the directory is AppConfig.DataDir/Name and rootDir is ignored. With
        /// UserId 7, rootDir "root" and Name "n", it is root/7/n. The path goes through
        /// FilesystemUtils.EnsureDirs before it is returned.
        /// </summary>
        public string CreateCacheDir(string rootDir)
        {
            string cacheDir;
            if (!DependOnUser)
            {
                cacheDir = Path.Combine(AppConfig.DataDir, Name);
            }
            else
            {
                cacheDir = Path.Combine(rootDir, UserId.ToString(), Name);
            }
            
            FilesystemUtils.EnsureDirs(cacheDir);
            return cacheDir;
        }

        public bool IsSizeLimited => TotalSize > 0;

        /// <summary>
        /// A TotalSize of zero or less disables clean-up. With TotalSize 100, a current size of 150
        /// triggers clean-up, while a size of exactly 100 does not.
        /// </summary>
        public bool ShouldBeCleanUpProcessed(long currentSize)
        {
            return IsSizeLimited && TotalSize < currentSize;
        }
    }
}

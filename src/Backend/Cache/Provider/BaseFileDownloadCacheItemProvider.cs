/*
 * Base for cache providers whose items are files downloaded from a URI that subclasses build for
 * each id, stored under a cache directory made from AppConfig.DataDir. ResolveAsync does the first
 * download and fills the item metadata from the clock, the download's ETag and content length, and
 * the setup's lifetimes. Refresh downloads again, passing the stored ETag and timestamp to the
 * downloader. Load rebuilds an item only while its file still exists, and Delete removes that
 * file. Any unhandled download status is logged as a warning and thrown as ArgumentException.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Cache.Provider
{
    public abstract class BaseFileDownloadCacheItemProvider : BaseCacheItemProvider<string>
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly string baseDataDir;

        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        /// <summary>
        /// Queue used for the first download in ResolveAsync; it defaults to Models.
        /// </summary>
        private readonly QueueId downloaderQueue;

        protected BaseFileDownloadCacheItemProvider(ICurrentDateTimeProvider currentDateTimeProvider,
            SydenorCacheSetup setup, QueueId downloaderQueue = QueueId.Models) : base(setup)
        {
            // CacheSetup is already set here because the base constructor runs first and rejects a
            // null setup.
            this.baseDataDir = CacheSetup.CreateCacheDir(AppConfig.DataDir);
            this.currentDateTimeProvider = currentDateTimeProvider;
            this.downloaderQueue = downloaderQueue;
        }

        protected abstract string CreateLocalFileId(string id);

        protected abstract string CreateFileUri(string id);

        public override async Task<ISydenorCacheItem<string>> ResolveAsync(string id, CancellationToken ct)
        {
            var fileUri = CreateFileUri(id);
            // The local path is the cache directory joined with the subclass's file id, so ids
            // that map to the same file id share one file.
            var localFileId = GetLocalFileId(id);
            var downloader = new DownloaderToFile(fileUri, localFileId);

            var result = await downloader.DownloadAsync(this.downloaderQueue, ct).ConfigureAwait(false);
            // Only Downloaded produces an item; every other status falls through to the throw
            // below.
            if (result.Status == DownloaderResultStatus.Downloaded)
            {
                // One timestamp feeds CreatedAt, LastUpdated and LastUsed, so all three match
                // exactly.
                var now = this.currentDateTimeProvider.GetNow();
                return new BasicStringCacheItem(new SydenorCacheItemSettings
                {
                    Id = id,
                    LocalStoreId = localFileId,
                    CreatedAt = now,
                    LastUpdated = now,
                    Size = downloader.ContentLength,
                    LastUsed = now,
                    ETag = downloader.ETag,
                    LifeTime = CacheSetup.DefaultItemLifeTime,
                    ValidityTime = CacheSetup.DefaultItemValidityTime
                }, localFileId);
            }

            var errMsg =
                $"Item with id: {id} can not be downloaded status: {result.Status}, error message: [{result.ErrorCode}] {result.ErrorText}";
            log.Warn(errMsg);
            throw new System.ArgumentException(errMsg);
        }

        public override async Task<ISydenorCacheItem<string>> Refresh(ISydenorCacheItem<string> item, CancellationToken ct)
        {
            var fileUri = CreateFileUri(item.Id);
            // The stored ETag and LastUpdated go to the downloader, which can then report
            // NotModified instead of a full download.
            var downloader = new DownloaderToFile(fileUri,
                item.LocalStoreId) {ETag = item.ETag, LastModified = item.LastUpdated};
            var result = await downloader.DownloadAsync(QueueId.Models, ct).ConfigureAwait(false);

            var now = this.currentDateTimeProvider.GetNow();
            // The copy starts with the old ETag and size, and both timestamps move to now whether
            // or not the file changed.
            var refreshedItem = new BasicStringCacheItem(item, item.LocalStoreId) {LastUpdated = now, LastUsed = now};
            switch (result.Status)
            {
                case DownloaderResultStatus.Downloaded:
                    refreshedItem.ETag = downloader.ETag;
                    refreshedItem.Size = downloader.ContentLength;
                    return refreshedItem;
                // NotModified keeps the existing file, ETag and size.
                case DownloaderResultStatus.NotModified: return refreshedItem;
            }

            var errMsg =
                $"Item with id: {item.Id} can not be downloaded status: {result.Status}, error message: [{result.ErrorCode}] {result.ErrorText}";
            log.Warn(errMsg);
            throw new System.ArgumentException(errMsg);
        }

        public override ISydenorCacheItem<string> Load(ISydenorCacheItem itemDef)
        {
            // Returning null when the file is gone means metadata whose file is missing is not
            // restored as an item.
            if (itemDef == null || string.IsNullOrEmpty(itemDef.Id) || !File.Exists(itemDef.LocalStoreId))
            {
                return null;
            }

            return new BasicStringCacheItem(itemDef, itemDef.LocalStoreId);
        }

        public override void Delete(ISydenorCacheItem item)
        {
            FileUtils.DeleteFile(item.LocalStoreId);
        }

        public override ISydenorCacheItem<string> Update(string newValue, ISydenorCacheItem oldCacheItem)
        {
            throw new System.NotImplementedException("Update method for file downloader provider is not implemented");
        }

        private string GetLocalFileId(string id)
        {
            var localFileId = CreateLocalFileId(id);
            return Path.Combine(baseDataDir, localFileId);
        }
    }
}

/*
 * Caches the full list of avatar part details as a JSON file on disk and as an in-memory array.
 * ResolveAsync downloads the file into the cache directory and parses it. Refresh repeats the
 * download with the stored ETag and last-update time, so an unchanged file keeps its current
 * value. Load reads an earlier file back without any network access, and Delete removes it.
 * ResolveAsync and Refresh accept only AvatarPartsManager.AllPartsItemId, and each logs and throws
 * ArgumentException for a download status they don't handle.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Avatar.CacheItemProvider
{
    public class AvatarPartsCacheItemProvider : BaseCacheItemProvider<PartDetail[]>
    {
        private readonly Uri baseUri;
        private const string DataPath = "/avatars/parts/";
        private const string ItemLocalName = "all_avatars_parts";
        
        /// <summary>
        /// The cache directory comes from CacheSetup.CreateCacheDir under AppConfig.DataDir, once
        /// per provider instance.
        /// </summary>
        private readonly string baseDataDir;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        public AvatarPartsCacheItemProvider(Uri baseUri, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup) : base(setup)
        {
            this.baseUri = baseUri;
            this.currentDateTimeProvider = currentDateTimeProvider;
            baseDataDir = CacheSetup.CreateCacheDir(AppConfig.DataDir);
        }

        /// <summary>
        /// The file name never depends on the id, so there is exactly one local copy of the parts
        /// list.
        /// </summary>
        private string GetLocalFileId()
        {
            return Path.Combine(baseDataDir, ItemLocalName);
        }

        public override async Task<ISydenorCacheItem<PartDetail[]>> ResolveAsync(string id, CancellationToken ct)
        {
            // The id is checked first, so an unsupported key fails before any download starts.
            var itemId = CheckId(id);

            var path = CreateFileUri();
           
            var localFileId = GetLocalFileId();

            var downloader = new DownloaderToFile(path, localFileId);

            // Runs on the Models queue, not on the ServiceRequests queue used by the API-based
            // providers.
            var result = await downloader.DownloadAsync(QueueId.Models, ct).ConfigureAwait(false);
            
            // Only a full download yields an item. Every other status falls through to the warning
            // and the exception below.
            if (result.Status == DownloaderResultStatus.Downloaded)
            {
                // One timestamp serves for creation, update and last use, so a new item starts
                // with all three equal.
                var t = (DateTimeOffset) currentDateTimeProvider.GetNow();
                
                // The download's ETag and content length are stored so that Refresh can hand them
                // back to the downloader later.
                var settings = new SydenorCacheItemSettings
                {
                    Id = itemId,
                    LocalStoreId = localFileId,
                    CreatedAt = t,
                    LastUpdated = t,
                    LifeTime = CacheSetup.DefaultItemLifeTime,
                    ValidityTime = CacheSetup.DefaultItemValidityTime,
                    ETag = downloader.ETag,
                    Size = downloader.ContentLength,
                    LastUsed = t
                };

                // The value is parsed from the local file at localFileId, not from a response
                // object.
                var value = FilesystemUtils.SimpleJsonLoad<PartDetail[]>(localFileId);

                return new PartDetailCacheItem(settings, value);
            }
            
            // The status, error code and error text appear in both the log entry and the exception
            // message.
            var errTxt = $"Avatar parts item can not be downloaded, status: {result.Status}, error message: [{result.ErrorCode}] {result.ErrorText}";
            log.Warn(errTxt);
            throw new ArgumentException(errTxt);
        }

        private static string CheckId(string id)
        {
            if (id != AvatarPartsManager.AllPartsItemId)
            {
                throw new ArgumentException($"Id: {id} is not supported");
            }

            return id;
        }

        private string CreateFileUri()
        {
            // Setting Path replaces the path of baseUri rather than appending to it, so any path
            // segment already in baseUri is dropped.
            var uriBuilder = new UriBuilder(baseUri)
            {
                Path = DataPath
            };
            return uriBuilder.Uri.ToString();
        }

        public override async Task<ISydenorCacheItem<PartDetail[]>> Refresh(ISydenorCacheItem<PartDetail[]> item, CancellationToken ct)
        {
            var path = CreateFileUri();

            // The id is checked before any download begins.
            CheckId(item.Id);

            // The stored ETag and LastUpdated are given to the downloader, which is what makes the
            // NotModified result handled below possible.
            var downloader = new DownloaderToFile(path, item.LocalStoreId) {
                ETag = item.ETag,
                LastModified = item.LastUpdated,
            };

            var result = await downloader.DownloadAsync(QueueId.Models, ct).ConfigureAwait(false);
            
            var actualNow = (DateTimeOffset) currentDateTimeProvider.GetNow();

            switch (result.Status)
            {
                case DownloaderResultStatus.Downloaded:
                {
                    // The new content was downloaded to the same LocalStoreId, so it is re-parsed
                    // and the new ETag and size are recorded.
                    var value = FilesystemUtils.SimpleJsonLoad<PartDetail[]>(item.LocalStoreId);

                    return new PartDetailCacheItem(item, value)
                    {
                        LastUpdated = actualNow,
                        LastUsed = actualNow,
                        ETag = downloader.ETag,
                        Size = downloader.ContentLength
                    };
                }
                // The in-memory value from item.Get() is kept, and only LastUpdated and LastUsed
                // move to now. ETag and Size stay as they were.
                case DownloaderResultStatus.NotModified:
                {
                    return new PartDetailCacheItem(item, item.Get())
                    {
                        LastUpdated = actualNow,
                        LastUsed = actualNow
                    };
                }
                
                // Any other status logs a warning and throws, and the previous item is not
                // returned.
                default:
                    var errTxt = $"Avatar parts item can not be downloaded, status: {result.Status}, error message: [{result.ErrorCode}] {result.ErrorText}";
                    log.Warn(errTxt);
                    throw new ArgumentException(errTxt);
            }
        }
        
        public override ISydenorCacheItem<PartDetail[]> Load(ISydenorCacheItem itemDef)
        {
            // A missing definition or a missing file yields null instead of an exception.
            if (itemDef == null || !File.Exists(itemDef.LocalStoreId))
            {
                return null;
            }
            
            var json = FilesystemUtils.SimpleJsonLoad<PartDetail[]>(itemDef.LocalStoreId);

            return new PartDetailCacheItem(itemDef, json);
        }

        public override void Delete(ISydenorCacheItem item)
        {
            // Removes the on-disk copy, after which Load for this item returns null.
            FileUtils.DeleteFile(item.LocalStoreId);
        }

        public override ISydenorCacheItem<PartDetail[]> Update(PartDetail[] newValue, ISydenorCacheItem oldCacheItem)
        {
            var actualNow = (DateTimeOffset) currentDateTimeProvider.GetNow();
 
            // Pairs the new value with the old item's metadata and fresh timestamps. This method
            // does not write the file at LocalStoreId.
            var newItem = new PartDetailCacheItem(oldCacheItem, newValue)
            {
                LastUpdated = actualNow,
                LastUsed = actualNow,
            };
            
            return newItem;
        }
        
        /// <summary>
        /// Shared logger for the warnings written before throwing on a failed download.
        /// </summary>
        private static readonly NLogger log = SydenorLogger.GetLogger();
    }
}

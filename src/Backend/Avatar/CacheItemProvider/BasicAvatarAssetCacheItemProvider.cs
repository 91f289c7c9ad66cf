/*
 * Maps avatar asset ids, either absolute URIs or paths relative to a CDN host, to download URIs
 * and local file names for the file-download cache, which queues them on the Models queue.
 */
using System;
using System.IO;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar.CacheItemProvider
{
    public class BasicAvatarAssetCacheItemProvider : BaseFileDownloadCacheItemProvider
    {
        private readonly Uri baseCdnHost;
        
        public BasicAvatarAssetCacheItemProvider(string baseCdnHostUri, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup): base(currentDateTimeProvider, setup, QueueId.Models)
        {
            // A null or empty host throws here, so relative ids always have a base to resolve
            // against.
            if(string.IsNullOrEmpty(baseCdnHostUri)) throw new ArgumentNullException(nameof(baseCdnHostUri));
            baseCdnHost = new Uri(baseCdnHostUri);
        }

        protected override string CreateLocalFileId(string id)
        {
            // Only the last path segment is kept, with the query dropped, so an absolute id ending
            // /a/hat.png and a plain "a/hat.png" both become hat.png.
            if (Uri.TryCreate(id, UriKind.Absolute, out var uri))
            {
                id = uri.LocalPath;
            }
            return Path.GetFileName(id);
        }

        protected override string CreateFileUri(string id)
        {
            if (Uri.TryCreate(id, UriKind.Absolute, out var uri))
                return id;

            // Uses standard URI resolution: a leading slash on id replaces the host's whole path,
            // and a host without a trailing slash loses its last segment.
            uri = new Uri(baseCdnHost, id);
            return uri.ToString();
        }
    }
}

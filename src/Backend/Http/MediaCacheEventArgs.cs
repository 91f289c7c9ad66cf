/*
 * Carries the URL of a cached media item together with its bytes to handlers of a media cache
 * event.
 */
using System;

namespace Sydenor.Backend.Http
{
    public class MediaCacheEventArgs : EventArgs
    {
        public MediaCacheEventArgs(string url, byte[] data)
        {
            Url = url;
            Data = data;
        }

        public string Url { get; }

        public byte[] Data { get; }
    }
}

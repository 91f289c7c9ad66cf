using System;

namespace PeldaRia.Concurrency
{
    public class FileUrlCacheEventArgs : EventArgs
    {
        public FileUrlCacheEventArgs(string key, string url, string filePath)
        {
            Key = key;
            Url = url;
            FilePath = filePath;
        }

        public string Key { get; }

        public string Url { get; }

        /// <summary>
        /// Local file that now holds the new download.
        /// </summary>
        public string FilePath { get; }
    }
}

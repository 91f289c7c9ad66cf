/*
 * Keeps cache metadata in memory like its base class and mirrors it to a JSON file. Init sets the
 * file path and replaces the items with the file's contents. After that, every add, update or
 * delete that the base reports as a change rewrites the whole file with all items. Init has to run
 * with a real path before any change, because the parameterless constructor leaves the path empty.
 */
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using fastJSON;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Cache
{
    public class SydenorCacheMetaDataFileProvider : SydenorCacheMetaDataMemoryProvider
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private string filePath;

        public SydenorCacheMetaDataFileProvider() : this(string.Empty, new List<ISydenorCacheItem>())
        {
        }

        public SydenorCacheMetaDataFileProvider(string source, List<ISydenorCacheItem> initItems) : base(initItems)
        {
            this.filePath = source;
        }

        public override List<ISydenorCacheItem> Init(string source)
        {
            if (Debug) log.Debug($"Try to init from source {source}");
            this.filePath = source;
            this.Items = GetCachedItems();
            // Returns a copy, so a caller that changes the list does not change Items.
            return this.Items.ToList();
        }

        protected override bool AddOrUpdateInternal(IEnumerable<ISydenorCacheItem> itemsToAdd)
        {
            // The base returns false when nothing changed, and then the file write is skipped.
            if (base.AddOrUpdateInternal(itemsToAdd)) {
                SaveOrUpdateFile();
                return true;
            }

            return false;
        }

        protected override bool DeleteInternal(IEnumerable<ISydenorCacheItem> itemsToDelete)
        {
            if (base.DeleteInternal(itemsToDelete))
            {
                SaveOrUpdateFile();
                return true;
            }

            return false;
        }

        private void SaveOrUpdateFile()
        {
            if (Debug) log.Debug($"Try to save items {this.Items?.Count} into the file: {filePath}");
            var json = JSON.ToJSON(this.Items);
            FileUtils.WriteAllText(filePath, json);
            if (Debug) log.Debug($"Items {this.Items?.Count} saved into the file: {filePath}");
        }

        private List<ISydenorCacheItem> GetCachedItems()
        {
            if (Debug) log.Debug("Try to load items from file: " + filePath);
            var json = FileUtils.ReadAllText(filePath);
            
            // Empty content starts the cache with no items instead of trying to parse it.
            if (string.IsNullOrEmpty(json))
            {
                return new List<ISydenorCacheItem>();
            }

            // Deserializes into the concrete item type, which the parser can build, and then casts
            // each item to the interface.
            var items = JSON.ToObject<List<SydenorCacheMetaDataItem>>(json);
            if (Debug) log.Debug($"Items {items.Count} loaded from file: {filePath}");

            return items.Select(i => (ISydenorCacheItem) i).ToList();
        }
    }
}

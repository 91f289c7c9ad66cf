using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Api;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Category
{
    /// <summary>
    /// Catalogue whose items are grouped in categories (routes, workouts). The category list and
    /// each category's items are kept in storage, read from there, refreshed from the API once
    /// they go stale, and every refresh is announced through the subclass's messages.
    /// </summary>
    public abstract class CategoryItemsManager<T> : EventAggregatorSubscriber, ICachedData
        where T : CategoryItemDataBase
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(CategoryItemsManager<T>));

        /// <summary>
        /// With AlwaysRefreshFromApi set, categories and their items go stale after one minute
        /// instead of one hour.
        /// </summary>
        private static readonly TimeSpan SyncSpan = AppConfig.AlwaysRefreshFromApi ? TimeSpan.FromMinutes(1) : TimeSpan.FromHours(1);

        /// <summary>
        /// Stored items not saved again for this long are dropped by TryClearCachedData.
        /// </summary>
        private static readonly TimeSpan ItemsKeepSpan = TimeSpan.FromDays(30);

        private readonly CategoryDao categoryDao;
        private readonly CategoryItemsDao<T> itemsDao;
        private readonly CacheSyncOne<IReadOnlyList<CategoryData>> categoriesCacheSync;
        private readonly CacheSync<int, IReadOnlyList<T>> itemsCacheSync;

        protected CategoryItemsManager(CategoryDao categoryDao, CategoryItemsDao<T> itemsDao) : base(null, true)
        {
            this.categoryDao = categoryDao ?? throw new ArgumentNullException(nameof(categoryDao));
            this.itemsDao = itemsDao ?? throw new ArgumentNullException(nameof(itemsDao));

            categoriesCacheSync = new CacheSyncOne<IReadOnlyList<CategoryData>>(
                categoryDao.Load,
                RefreshCategoriesFromApi,
                SyncSpan);

            itemsCacheSync = new CacheSync<int, IReadOnlyList<T>>(
                itemsDao.LoadCategoryItems,
                RefreshCategoryItemsFromApi,
                SyncSpan);
        }

        protected abstract ApiOperationGetCategories GetCategoriesApiOperation { get; }

        protected abstract ApiOperation<IReadOnlyList<T>> GetCategoryItemsApiOperation(int categoryId);

        /// <summary>
        /// categories is null when the refresh failed.
        /// </summary>
        protected abstract void PublishMessageAfterRefreshCategories(IReadOnlyList<CategoryData> categories);

        /// <summary>
        /// itemsList is null when the refresh failed.
        /// </summary>
        protected abstract void PublishMessageAfterRefreshCategoriesByCategoryId(int categoryId, IReadOnlyList<T> itemsList);

        /// <summary>
        /// The stored categories, empty when none are stored. When they are stale, a refresh is
        /// started and its result arrives through the categories message.
        /// </summary>
        public virtual IReadOnlyList<CategoryData> GetCategories(out bool expired)
        {
            expired = categoriesCacheSync.IsExpired();
            if (expired)
            {
                LogFailure(categoriesCacheSync.GetFreshAsync(), "categories");
            }

            return categoriesCacheSync.Get() ?? new List<CategoryData>();
        }

        /// <summary>
        /// The stored items of the category, empty when none are stored. When they are stale, a
        /// refresh is started and its result arrives through the category items message.
        /// </summary>
        public IReadOnlyList<T> GetCategoryItems(int categoryId, out bool expired)
        {
            expired = itemsCacheSync.IsExpired(categoryId);
            if (expired)
            {
                LogFailure(itemsCacheSync.GetFreshAsync(categoryId, CancellationToken.None), "items of category " + categoryId);
            }

            return itemsCacheSync.Get(categoryId) ?? new List<T>();
        }

        /// <summary>
        /// Fetches the categories again even when they are fresh; null when the fetch failed. The
        /// items they hold may have changed too (favourites, own items), so they go stale.
        /// </summary>
        public Task<IReadOnlyList<CategoryData>> RefreshCategories()
        {
            categoriesCacheSync.SetExpired();
            itemsCacheSync.SetExpiredAll();
            return categoriesCacheSync.GetFreshAsync();
        }

        public virtual void ClearCachedData()
        {
            categoryDao.RemoveAll();
            itemsDao.RemoveAll();
            categoriesCacheSync.SetExpired();
            itemsCacheSync.SetExpiredAll();
        }

        /// <summary>
        /// Drops the stored items that were not saved again for ItemsKeepSpan, or every stored
        /// item when forced, and returns the ids of the dropped items. The category lists that
        /// held them go stale, so they are fetched again on the next read.
        /// </summary>
        protected virtual List<int> TryClearCachedData(bool force = false)
        {
            var savedBefore = force ? DateTime.MaxValue : DateTimeUtils.Now - ItemsKeepSpan;
            var removed = itemsDao.RemoveSavedBefore(savedBefore);
            if (removed.Count > 0)
            {
                log.Info($"Cached items dropped: {removed.Count}");
                itemsCacheSync.SetExpiredAll();
            }

            return removed;
        }

        private async Task<IReadOnlyList<CategoryData>> RefreshCategoriesFromApi()
        {
            IReadOnlyList<CategoryData> categories;
            try
            {
                categories = await GetCategoriesApiOperation.SendAsync();
            }
            catch (Exception e)
            {
                log.Warn(e, "Categories cannot be refreshed: " + e.Message);
                categories = null;
            }

            // A response that arrives after disposal is neither stored nor published.
            if (Disposed)
            {
                return null;
            }

            if (categories != null)
            {
                categoryDao.Save(categories);
            }

            PublishMessageAfterRefreshCategories(categories);
            return categories;
        }

        private async Task<IReadOnlyList<T>> RefreshCategoryItemsFromApi(int categoryId, CancellationToken token)
        {
            IReadOnlyList<T> items;
            try
            {
                items = await GetCategoryItemsApiOperation(categoryId).SendAsync(token);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                log.Warn(e, $"Items of category {categoryId} cannot be refreshed: {e.Message}");
                items = null;
            }

            if (Disposed)
            {
                return null;
            }

            if (items != null)
            {
                itemsDao.SaveCategoryItems(categoryId, items);
            }

            PublishMessageAfterRefreshCategoriesByCategoryId(categoryId, items);
            return items;
        }

        private static async void LogFailure(Task task, string what)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                log.Warn(e, $"Refresh of {what} failed: {e.Message}");
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Category
{
    /// <summary>
    /// Stores one user's items of one catalogue under users/&lt;userId&gt;/&lt;type&gt;: each item by its id
    /// (items/&lt;id&gt;), the item ids of each category (lists/&lt;categoryId&gt;) and when each item was
    /// last saved (saved), so that old items can be dropped.
    /// </summary>
    public class CategoryItemsDao<T> : BaseDao where T : CategoryItemDataBase
    {
        public CategoryItemsDao(int userId, string type, IStorageManager storage = null) : base(storage)
        {
            UserId = userId;
            TypeKey = StorageManager.CreateUserKey(userId, type);
        }

        public int UserId { get; }

        /// <summary>
        /// Key of the folder that holds everything of this catalogue for the user.
        /// </summary>
        protected string TypeKey { get; }

        private string ItemsKey => StorageManager.CreateKey(TypeKey, "items");

        private string ListsKey => StorageManager.CreateKey(TypeKey, "lists");

        private string SavedTimesKey => StorageManager.CreateKey(TypeKey, "saved");

        /// <summary>
        /// Null when the item is not stored.
        /// </summary>
        public T Load(int id)
        {
            var key = GetItemKey(id);
            var item = storage.LoadJson<T>(key);
            return CheckId(item, id, key) ? item : null;
        }

        public void Save(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            Save(new[] { item });
        }

        public void Save(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            var savedTimes = LoadSavedTimes();
            var now = DateTimeUtils.Now;
            foreach (var item in items)
            {
                storage.SaveJson(GetItemKey(item.Id), item);
                savedTimes[item.Id] = now;
            }

            storage.SaveJson(SavedTimesKey, savedTimes);
        }

        /// <summary>
        /// The stored items of the category in the listed order; items no longer stored are left
        /// out. Null when no list is stored for the category.
        /// </summary>
        public IReadOnlyList<T> LoadCategoryItems(int categoryId)
        {
            var ids = storage.LoadJson<List<int>>(GetListKey(categoryId));
            return ids?.Select(Load).Where(item => item != null).ToList();
        }

        /// <summary>
        /// Saves the items and the category's list of their ids.
        /// </summary>
        public void SaveCategoryItems(int categoryId, IReadOnlyList<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            Save(items);
            storage.SaveJson(GetListKey(categoryId), items.Select(item => item.Id).ToList());
        }

        /// <summary>
        /// Removes the items last saved before the given UTC time and returns their ids.
        /// </summary>
        public List<int> RemoveSavedBefore(DateTime timeUtc)
        {
            var savedTimes = LoadSavedTimes();
            var removed = savedTimes.Where(pair => pair.Value < timeUtc).Select(pair => pair.Key).ToList();
            foreach (var id in removed)
            {
                storage.Delete(GetItemKey(id));
                savedTimes.Remove(id);
            }

            if (removed.Count > 0)
            {
                storage.SaveJson(SavedTimesKey, savedTimes);
            }

            return removed;
        }

        /// <summary>
        /// Removes the items, the category lists and the saved times.
        /// </summary>
        public override void RemoveAll()
        {
            storage.DeleteAll(ItemsKey);
            storage.DeleteAll(ListsKey);
            storage.Delete(SavedTimesKey);
        }

        private Dictionary<int, DateTime> LoadSavedTimes()
        {
            return storage.LoadJson<Dictionary<int, DateTime>>(SavedTimesKey) ?? new Dictionary<int, DateTime>();
        }

        private string GetItemKey(int id)
        {
            return StorageManager.CreateKey(ItemsKey, id);
        }

        private string GetListKey(int categoryId)
        {
            return StorageManager.CreateKey(ListsKey, categoryId);
        }
    }
}

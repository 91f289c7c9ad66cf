/*
 * Saves and loads one user's category list for one catalogue type as a single JSON entry, so every
 * Save replaces the whole list and RemoveAll deletes it.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Category
{
    /// <summary>
    /// Stores one user's category list of one catalogue under users/&lt;userId&gt;/&lt;type&gt;/categories.
    /// </summary>
    public class CategoryDao : BaseDao
    {
        private readonly string categoriesKey;

        public CategoryDao(string type, int userId)
        {
            // The key is fixed at construction, so one instance always addresses the same user and
            // type.
            categoriesKey = StorageManager.CreateUserKey(userId, type, "categories");
        }

        /// <summary>
        /// Null when nothing is stored.
        /// </summary>
        public List<CategoryData> Load()
        {
            return storage.LoadJson<List<CategoryData>>(categoriesKey);
        }

        public void Save(IReadOnlyList<CategoryData> categories)
        {
            // An empty list can be stored; null is refused so that a null from Load keeps meaning
            // nothing is stored.
            if (categories == null)
            {
                throw new ArgumentNullException(nameof(categories));
            }

            storage.SaveJson(categoriesKey, categories);
        }

        public override void RemoveAll()
        {
            storage.Delete(categoriesKey);
        }
    }
}

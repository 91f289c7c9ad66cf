using System.Collections.Generic;

namespace Sydenor.Backend.Category
{
    /// <summary>
    /// Categories after a refresh; null when the refresh failed.
    /// </summary>
    public class CategoriesRefreshedMessage
    {
        public IReadOnlyList<CategoryData> Categories { get; }

        public CategoriesRefreshedMessage(IReadOnlyList<CategoryData> categories)
        {
            Categories = categories;
        }
    }
}

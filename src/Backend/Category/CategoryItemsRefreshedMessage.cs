using System.Collections.Generic;

namespace Sydenor.Backend.Category
{
    /// <summary>
    /// Items of one category after a refresh; Data is null when the refresh failed.
    /// </summary>
    public class CategoryItemsRefreshedMessage<T>
    {
        public int CategoryId { get; }
        public IReadOnlyList<T> Data { get; }

        public CategoryItemsRefreshedMessage(int categoryId, IReadOnlyList<T> data)
        {
            CategoryId = categoryId;
            Data = data;
        }
    }
}

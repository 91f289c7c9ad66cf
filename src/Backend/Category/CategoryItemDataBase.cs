using System;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Category
{
    /// <summary>
    /// Base of the items a category lists (routes, workouts); Id identifies the item.
    /// </summary>
    [Serializable]
    public class CategoryItemDataBase : BaseData
    {
    }
}

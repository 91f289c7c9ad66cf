/*
 * A route-specific subtype of the category refresh message, adding nothing beyond a distinct type.
 */
using System.Collections.Generic;
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Route.Messages
{
    public class RouteCategoriesRefreshedMessage : CategoriesRefreshedMessage
    {
        public RouteCategoriesRefreshedMessage(IReadOnlyList<CategoryData> categories) : base(categories)
        {
        }
    }
}

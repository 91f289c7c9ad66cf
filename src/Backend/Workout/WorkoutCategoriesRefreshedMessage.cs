/*
 * Category-refresh message for workouts, passing its categories straight to the base message.
 */
using Sydenor.Backend.Category;
using System.Collections.Generic;

namespace Sydenor.Backend.Workout
{
    public class WorkoutCategoriesRefreshedMessage : CategoriesRefreshedMessage
    {
        public WorkoutCategoriesRefreshedMessage(IReadOnlyList<CategoryData> categories) : base(categories)
        {
        }
    }
}

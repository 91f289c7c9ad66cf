/*
 * Message announcing refreshed workouts for one category id, passed unchanged to the generic base.
 */
using Sydenor.Backend.Category;
using System.Collections.Generic;

namespace Sydenor.Backend.Workout
{
    public class WorkoutsCategoryItemsRefreshedMessage : CategoryItemsRefreshedMessage<WorkoutData>
    {
        public WorkoutsCategoryItemsRefreshedMessage(int categoryId, IReadOnlyList<WorkoutData> data) : base(categoryId, data)
        {
        }
    }
}

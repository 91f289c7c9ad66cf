/*
 * Category storage for workouts; note the base takes (type, userId), reversed here.
 */
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout
{
    public class WorkoutCategoryDao : CategoryDao
    {
        public WorkoutCategoryDao(int userId, string type) : base(type, userId)
        {
        }
    }
}

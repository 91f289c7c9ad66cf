/*
 * Reuses the category request unchanged except for its path.
 */
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationGetWorkoutCategories : ApiOperationGetCategories
    {
        protected override string Uri => "/interval/categories";
    }
}

/*
 * Stores workout items per user and type, optionally in a given IStorageManager.
 */
using Sydenor.Backend.Category;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Workout
{
    public class WorkoutDao : CategoryItemsDao<WorkoutData>
    {
        public WorkoutDao(int userId, string type, IStorageManager storage = null) : base(userId, type, storage)
        {
        }
    }
}

/*
 * Runs the two workout requests for the user id fixed at construction, building a new operation on
 * each call. Import errors reach the caller unchanged. Listing errors are swallowed and give null,
 * except ApiNotAuthorizedException, which is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.TrainingPeaks
{
    public class TrainingPeaksManager
    {
        private readonly int userId;

        public TrainingPeaksManager(int userId)
        {
            this.userId = userId;
        }
        
        public async Task<WorkoutData> ImportTrainingPeaksWorkoutById(int wodid,
            CancellationToken token)
        {
            WorkoutData result =
                await new ApiOperationImportTrainingPeaksWorkout(userId, wodid)
                    .SendAsync(token);
            return result;
        }
        
        public async Task<IReadOnlyList<TrainingPeaksData>> GetTrainingPeaksWorkoutsOfDay(
            bool includeUnsupported, CancellationToken token)
        {
            // Any exception other than ApiNotAuthorizedException falls through to the final
            // return, so callers see null both on failure and when the parser returned null.
            try {
                IReadOnlyList<TrainingPeaksData> result =
                    await new ApiOperationGetTrainingPeaksWorkoutsOfDay(userId, includeUnsupported)
                        .SendAsync(token, doNotThrowException: true);
                return result;
            } catch (ApiNotAuthorizedException e) {
                throw e;
            } catch (Exception) { }
            return null;
        }
    }
}

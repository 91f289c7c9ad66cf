using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;

namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// Workout catalogue of one user: categories and their workouts (stored and cached by the
    /// category base), workout details (stored, fetched again after an hour), search, efforts and
    /// the user's favourites. FTP tests are not fetched but built here for the rider's target FTP.
    /// </summary>
    public class WorkoutManager : CategoryItemsManager<WorkoutData>
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(WorkoutManager));

        private const string StorageType = "workouts";
        private const string DetailStorageType = "workout-details";

        /// <summary>
        /// Id of the FTP test in the workout lists; its profile is built by CreateFtpTest.
        /// </summary>
        public const int FtpTestWorkoutId = 90001;

        private static readonly TimeSpan DetailSyncSpan = AppConfig.AlwaysRefreshFromApi ? TimeSpan.FromMinutes(1) : TimeSpan.FromHours(1);

        /// <summary>
        /// FTP test steps: minutes and percent of the target FTP. The test itself is 20 minutes at
        /// 105 %, as FTP is about 95 % of the best 20-minute power; the last step is the cool-down.
        /// </summary>
        private static readonly (float Minutes, float FtpPercent)[] FtpTestSteps =
        {
            (10, 50), (5, 75),
            (1, 100), (1, 50), (1, 100), (1, 50), (1, 100), (1, 50),
            (5, 50), (20, 105), (10, 45)
        };

        /// <summary>
        /// Storage of single workouts with their steps, apart from the base's list items, which
        /// come without steps and would otherwise replace them.
        /// </summary>
        private readonly WorkoutDao workoutDao;
        private readonly CacheSync<int, WorkoutData> detailCacheSync;

        public WorkoutManager(int userId)
            : base(new WorkoutCategoryDao(userId, StorageType), new WorkoutDao(userId, StorageType))
        {
            workoutDao = new WorkoutDao(userId, DetailStorageType);
            detailCacheSync = new CacheSync<int, WorkoutData>(workoutDao.Load, RefreshWorkout, DetailSyncSpan);
        }

        protected override ApiOperationGetCategories GetCategoriesApiOperation => new ApiOperationGetWorkoutCategories();

        protected override ApiOperation<IReadOnlyList<WorkoutData>> GetCategoryItemsApiOperation(int categoryId)
        {
            return new ApiOperationGetWorkoutList(categoryId);
        }

        public static bool IsFtpTest(int workoutId)
        {
            return workoutId == FtpTestWorkoutId;
        }

        /// <summary>
        /// The FTP test with the given id set up for targetFtp watts: power targets in watts, the
        /// duration without the cool-down. Null for an id that is not an FTP test.
        /// </summary>
        public static WorkoutData CreateFtpTest(int workoutId, int targetFtp)
        {
            if (!IsFtpTest(workoutId))
            {
                return null;
            }

            var intervals = new List<WorkoutIntervalData>();
            double tss = 0;
            foreach (var (minutes, ftpPercent) in FtpTestSteps)
            {
                intervals.Add(new WorkoutIntervalData
                {
                    Id = intervals.Count + 1,
                    Duration = minutes * 60,
                    PrimaryValue = (float) Math.Round(targetFtp * ftpPercent / 100.0)
                });
                // TSS = hours * IF^2 * 100, with IF the intensity of the step.
                tss += minutes / 60.0 * ftpPercent * ftpPercent / 100.0;
            }

            float totalSeconds = intervals.Sum(i => i.Duration);
            return new WorkoutData
            {
                Id = workoutId,
                Name = I18n.Workout.Get("ftpTestName"),
                Description = I18n.Workout.Get("ftpTestDescription"),
                Type = WorkoutType.Power,
                Certification = WorkoutCertification.Certified,
                Tss = (float) Math.Round(tss),
                If = (float) Math.Sqrt(tss / (totalSeconds / 3600.0) / 100.0),
                Duration = totalSeconds - intervals[intervals.Count - 1].Duration,
                Intervals = intervals,
                Instructions = new List<WorkoutInstructionData>()
            };
        }

        /// <summary>
        /// Route shown with a workout that recommends none.
        /// </summary>
        public static int GetDefaultRecommendedRouteId()
        {
            return DefaultRoute.GetDefaultRouteId(SportProfile.Cycling);
        }

        public static RouteInfoData GetDefaultRecommendedRoute()
        {
            return IoC.Get<RouteManager>().GetRouteInfo(GetDefaultRecommendedRouteId())
                   ?? DefaultRoute.GetDefaultRouteInfo(SportProfile.Cycling);
        }

        /// <summary>
        /// Workouts whose names match the text; null when the search failed or was cancelled.
        /// </summary>
        public Task<IReadOnlyList<WorkoutData>> SearchWorkouts(string name, CancellationToken token = default)
        {
            return new ApiOperationGetWorkoutList(name).SendAsync(token, doNotThrowException: true);
        }

        /// <summary>
        /// The user's latest efforts on the workout, newest first; null when they cannot be loaded.
        /// </summary>
        public Task<List<WorkoutEffortData>> GetWorkoutEfforts(int workoutId, string userName)
        {
            return new ApiOperationGetWorkoutEfforts(workoutId, userName).SendAsync(CancellationToken.None, doNotThrowException: true);
        }

        /// <summary>
        /// The cached detail of the workout while it is fresh, else a new one from the API; null
        /// when it cannot be loaded. Cancellation throws.
        /// </summary>
        public async Task<WorkoutData> GetFreshWorkoutAsync(int workoutId, CancellationToken token)
        {
            try
            {
                return await detailCacheSync.GetFreshAsync(workoutId, token);
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                log.Warn(e, $"Workout {workoutId} cannot be loaded: {e.Message}");
                return null;
            }
        }

        public Task AddToFavourites(int workoutId)
        {
            return SetFavouriteWorkout(workoutId, OperationFavouriteType.Add);
        }

        public Task RemoveFromFavourites(int workoutId)
        {
            return SetFavouriteWorkout(workoutId, OperationFavouriteType.Remove);
        }

        public override void ClearCachedData()
        {
            base.ClearCachedData();
            workoutDao.RemoveAll();
            detailCacheSync.SetExpiredAll();
        }

        protected override void PublishMessageAfterRefreshCategories(IReadOnlyList<CategoryData> categories)
        {
            messenger.PublishOnCurrentThread(new WorkoutCategoriesRefreshedMessage(categories));
        }

        protected override void PublishMessageAfterRefreshCategoriesByCategoryId(int categoryId, IReadOnlyList<WorkoutData> itemsList)
        {
            messenger.PublishOnCurrentThread(new WorkoutsCategoryItemsRefreshedMessage(categoryId, itemsList));
        }

        private async Task SetFavouriteWorkout(int workoutId, OperationFavouriteType type)
        {
            await new ApiOperationFavouriteWorkout(workoutId, type).SendAsync();
            // Favourites are a category of their own, so the categories change too.
            await RefreshAfterChange(workoutId);
        }

        private async Task RefreshAfterChange(int workoutId)
        {
            detailCacheSync.SetExpired(workoutId);
            await GetFreshWorkoutAsync(workoutId, CancellationToken.None);
            await RefreshCategories();
        }

        private async Task<WorkoutData> RefreshWorkout(int workoutId, CancellationToken token)
        {
            var workout = await new ApiOperationGetWorkout(workoutId).SendAsync(token).ConfigureAwait(false);
            if (workout != null)
            {
                workoutDao.Save(workout);
                messenger?.PublishOnCurrentThread(new WorkoutRefreshedMessage(workout));
            }

            return workout;
        }
    }
}

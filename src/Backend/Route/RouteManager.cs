/*
 * Keeps route data for the active sport profile, adding route-specific caching to the category and
 * item handling inherited from CategoryItemsManager. Route info is read from a local RouteDao.
 * Route details and the recommended list go through cache-sync objects that load from that DAO and
 * refresh from API operations once their sync span has passed. Lookups and lists are filtered by
 * ActiveSportProfile, so changing the profile, directly or through a UserSettingsChangedMessage,
 * clears cached data and, for cycling, starts fetching the trial routes. Refreshes publish
 * messages on the messenger, and category and order choices are saved per sport profile through
 * the user manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.Category;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Implements IUserMandatoryDataLoader through MandatoryDataReady and MandatoryDataInit, and
    /// IHandle through Handle, which forwards the profile chosen in the user settings.
    /// </summary>
    public class RouteManager :
        CategoryItemsManager<RouteInfoData>,
        IHandle<UserSettingsChangedMessage>,
        IUserMandatoryDataLoader
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);
        /// <summary>
        /// With AppConfig.AlwaysRefreshFromApi set, both spans drop to DebugSyncSpan (one minute);
        /// otherwise route details expire after one hour and the recommended list after five
        /// minutes. These spans are fixed once, when the type is initialized.
        /// </summary>
        private static readonly TimeSpan RouteSyncSpan = AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromHours(1);
        private static readonly TimeSpan RecommendedSyncSpan = AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromMinutes(5);

        private readonly RouteDao routeDao;
        private readonly CacheSyncOne<IReadOnlyList<RouteRecommendationData>> recommendedCacheSync;
        /// <summary>
        /// Keyed by route id; loads from the DAO and falls back to RefreshRouteDetail when an entry
        /// is missing or expired.
        /// </summary>
        private readonly CacheSync<int, RouteDetailData> detailCacheSync;

        /// <summary>
        /// Backing field; the constructor writes it directly so that construction skips the
        /// setter's side effects.
        /// </summary>
        private SportProfile activeSportProfile;

        private readonly HttpRequestManager requestManager;
        private readonly IUserManager userManager;

        public SportProfile ActiveSportProfile
        {
            get
            {
                return activeSportProfile;
            }
            set
            {
                // The early return keeps a repeated assignment of the same profile from wiping
                // every cache.
                if (value == activeSportProfile)
                {
                    return;
                }

                activeSportProfile = value;
                // Cached categories, routes and details were fetched or filtered for the previous
                // profile, so all of them are dropped.
                ClearCachedData();

                if (value == SportProfile.Cycling)
                {
                    // The returned task is not awaited, so the setter returns before the trial
                    // routes have finished loading.
                    GetMandatoryTrialRoutes(CancellationToken.None);
                }
            }
        }

        /// <summary>
        /// The base class gets a CategoryDao scoped to "routes" and this user. The user manager and
        /// request manager come from the IoC container.
        /// </summary>
        public RouteManager(int userId, SportProfile activeSportProfile)
            : base(new CategoryDao("routes", userId), new RouteDao(userId))
        {
            userManager = IoC.Get<IUserManager>();
            requestManager = IoC.Get<HttpRequestManager>();

            routeDao = new RouteDao(userId);

            detailCacheSync = new CacheSync<int, RouteDetailData>(
                routeDao.LoadRouteDetail,
                RefreshRouteDetail,
                RouteSyncSpan);

            recommendedCacheSync = new CacheSyncOne<IReadOnlyList<RouteRecommendationData>>(
                routeDao.LoadRecommended,
                RefreshRecommended,
                RecommendedSyncSpan);

            // Assigns the field rather than the property, so constructing does not clear caches or
            // start the trial fetch.
            this.activeSportProfile = activeSportProfile;
        }

        protected override ApiOperationGetCategories GetCategoriesApiOperation
        {
            get
            {
                // A new operation is built on each read, so it always carries the current profile.
                return new ApiOperationGetRouteCategories(ActiveSportProfile);
            }
        }

        public bool HasTrial
        {
            get
            {
                // If there is no user manager or no user, a null subscription is passed to
                // HasTrial.
                return UserSubscriptionHelper.HasTrial(userManager?.GetUser()?.Subscription);
            }
        }

        public bool MandatoryDataReady
        {
            get
            {
                // Users without a trial, and the running profile, are ready at once, which matches
                // MandatoryDataInit skipping running.
                if (!HasTrial || ActiveSportProfile == SportProfile.Running)
                {
                    return true;
                }

                // Ready only when every trial route id resolves locally; GetRouteInfo also returns
                // null for a stored route that does not suit the active profile.
                foreach (var routeId in DefaultRoute.TrialRecommendedRoutes)
                {
                    if (GetRouteInfo(routeId) == null)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public override void ClearCachedData()
        {
            base.ClearCachedData();

            // Stored routes are removed and both caches are marked expired, so the next read
            // triggers a refresh instead of serving data from the old profile.
            routeDao.RemoveAll();
            detailCacheSync.SetExpiredAll();
            recommendedCacheSync.SetExpired();
        }

        /// <summary>
        /// Reports failure as false instead of throwing: cancellation is logged at Info and any
        /// other exception at Error. Unlike MandatoryDataReady, it does not check HasTrial.
        /// </summary>
        public async Task<bool> MandatoryDataInit(CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();

                if (ActiveSportProfile == SportProfile.Running)
                {
                    return true;
                }

                await GetMandatoryTrialRoutes(ct);

                return true;
            }
            catch (OperationCanceledException e)
            {
                log.Info(e, "Mandatory data cannot be loaded, cause operation was canceled!");
                return false;
            }
            catch (Exception e)
            {
                log.Error(e, "Mandatory data cannot be loaded, cause: " + e.Message);
                return false;
            }
        }

        protected override ApiOperation<IReadOnlyList<RouteInfoData>> GetCategoryItemsApiOperation(int categoryId)
        {
            // The list request carries the category, the active profile and whether the current
            // user is a new trial user.
            return new ApiOperationGetRoutesList(categoryId, ActiveSportProfile,
                UserDataExtension.IsNewUserTrial(userManager.GetUser()));
        }

        public IReadOnlyList<RouteInfoData> GetRoutesInfo(int categoryId, out bool expired)
        {
            var categoryItems = GetCategoryItems(categoryId, out expired);
            // Only the items are filtered to the active profile; the expired flag from the base is
            // passed through unchanged.
            return categoryItems.Where(RouteFilter).ToList();
        }

        public RouteInfoData GetRouteInfo(int routeId)
        {
            var routeInfo = routeDao.Load(routeId);
            if (routeInfo == null)
            {
                return null;
            }

            // A route stored for another sport is treated the same as a missing one.
            if (!routeInfo.IsSuitableForSport(ActiveSportProfile))
            {
                return null;
            }

            return routeInfo;
        }

        public RouteDetailData GetRouteDetail(int routeId)
        {
            var routeDetail = detailCacheSync.Get(routeId);
            if (routeDetail == null)
            {
                return null;
            }

            if (!routeDetail.RouteInfo.IsSuitableForSport(ActiveSportProfile))
            {
                return null;
            }

            return routeDetail;
        }

        public IReadOnlyList<RouteRecommendationData> GetRecommended()
        {
            return recommendedCacheSync.Get();
        }

        public async Task<RouteDetailData> GetFreshRouteDetailAsync(int routeId, CancellationToken token = default)
        {
            // Same profile check as GetRouteDetail, but awaits a fresh value through the cache's
            // GetFreshAsync.
            var routeDetail = await detailCacheSync.GetFreshAsync(routeId, token);
            if (routeDetail == null)
            {
                return null;
            }

            return routeDetail.RouteInfo.IsSuitableForSport(ActiveSportProfile) ? routeDetail : null;
        }

        public async Task<IReadOnlyList<RouteInfoData>> SearchRoutes(RouteSearchFilter filter, CancellationToken token = default(CancellationToken))
        {
            // Overwrites the caller's filter object, so any SportProfile it carried is replaced by
            // the active one. A null API result is returned as null.
            filter.SportProfile = ActiveSportProfile;
            var searchResult = await new ApiOperationGetRoutesList(filter).SendAsync(token);
            return searchResult?.Where(RouteFilter).ToList();
        }

        /// <summary>
        /// Static and independent of the active profile.
        /// </summary>
        public static Task<IReadOnlyList<RouteSplitResultData>> GetSplitResults(int id, CancellationToken token)
        {
            return new ApiOperationGetRouteSplitResults(id).SendAsync(token);
        }

        public async Task<int> GetLiveRidersCount(int routeId)
        {
            // Runs without cancellation on the ServiceRequests queue of the shared request
            // manager. Any exception returns 0, the same value as a route with no live riders.
            var apiOperation = new ApiGatewayOperationRidersCount(routeId, CancellationToken.None);

            try
            {
                var response = await apiOperation.SendAsync(
                    requestManager,
                    QueueId.ServiceRequests
                ).ConfigureAwait(false);

                return response.Count;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public void SaveLastSelectedCategoryId(int categoryId)
        {
            // The lambda returns whether settings changed, and false skips the save. A categoryId
            // of -1 is never stored, so it keeps the previous selection for this profile.
            userManager.SaveIf(s =>
            {
                var filter = s.LastSelectedRouteFilter[ActiveSportProfile];

                if (filter.CategoryId == categoryId || categoryId == -1)
                {
                    return false;
                }

                filter.CategoryId = categoryId;
                return true;
            });
        }

        public void SaveLastSelectedRouteOrder(RouteOrder order)
        {
            // Saves only when the order differs from the one stored for the active profile.
            userManager.SaveIf(s =>
            {
                var filter = s.LastSelectedRouteFilter[ActiveSportProfile];

                if (filter.RouteOrder == order)
                {
                    return false;
                }

                filter.RouteOrder = order;
                return true;
            });
        }

        public void SaveLastRouteOrderType(RouteOrderType orderType)
        {
            // Same pattern for the order type: unchanged values do not trigger a save.
            userManager.SaveIf(s =>
            {
                var filter = s.LastSelectedRouteFilter[ActiveSportProfile];

                if (filter.RouteOrderType == orderType)
                {
                    return false;
                }

                filter.RouteOrderType = orderType;
                return true;
            });
        }

        public ChangeRouteFilter GetLastSelectedRouteFilter()
        {
            // Null when the user manager has no settings; otherwise the filter stored for the
            // active profile.
            return userManager.GetSettings()?.LastSelectedRouteFilter[ActiveSportProfile];
        }

        private async Task<IReadOnlyList<RouteRecommendationData>> RefreshRecommended()
        {
            var recommendedList = await new ApiOperationGetRecommendedList()
                .SendAsync()
                .ConfigureAwait(false);

            // A null API result is returned without saving or publishing, so cached
            // recommendations are left untouched.
            if (recommendedList == null)
            {
                return null;
            }

            routeDao.SaveRecommended(recommendedList);

            // Publishes a new list copied from the result.
            messenger.PublishOnCurrentThread(new RecommendedRoutesRefreshedMessage(recommendedList.ToList()));

            return recommendedList;
        }

        private async Task GetMandatoryTrialRoutes(CancellationToken ct)
        {
            // For each trial route, local info is tried first and the detail is fetched from the
            // API only if that fails. Cancellation is checked after each route, so a cancel stops
            // the loop once the current route has been handled.
            foreach (var routeId in DefaultRoute.TrialRecommendedRoutes)
            {
                var routeInfo = GetRouteInfo(routeId);

                if (routeInfo == null)
                {
                    // try to refresh from API once
                    routeInfo = (await GetFreshRouteDetailAsync(routeId, ct))?.RouteInfo;
                }

                // Requests the route's video screen from MediaCache, with null when neither source
                // produced the route.
                MediaCache.Get(routeInfo?.VideoScreen);

                ct.ThrowIfCancellationRequested();
            }
        }

        private async Task<RouteDetailData> RefreshRouteDetail(int routeId, CancellationToken token)
        {
            var routeDetail = await new ApiOperationGetRouteDetail(routeId)
                .SendAsync(token)
                .ConfigureAwait(false);

            if (routeDetail != null)
            {
                // The detail is stored first, then TryClearCachedData(false) lets the base mark
                // stale entries without forcing a full clear.
                routeDao.AddOrUpdateDetail(routeId, routeDetail);
                TryClearCachedData(false);
            }

            // Published even when the result is null, so listeners learn that a refresh ended
            // without data.
            messenger.PublishOnCurrentThread(new RouteDetailRefreshedMessage(routeId, routeDetail));

            return routeDetail;
        }

        public void Handle(UserSettingsChangedMessage message)
        {
            // Goes through the property setter, so a message carrying the current profile changes
            // nothing.
            ActiveSportProfile = message.Data.SelectedSportProfile;
        }

        /// <summary>
        /// async void, so callers cannot await it or see failures; errors are only logged. The
        /// detail is refreshed after rating so that the new rating reaches the cache and listeners.
        /// </summary>
        public async void RateRoute(int routeId, int rating)
        {
            try
            {
                await new ApiOperationRateRoute(routeId, rating).SendAsync().ConfigureAwait(false);
                await RefreshRouteDetail(routeId, CancellationToken.None);
            }
            catch (Exception e)
            {
                log.Error(e, "Route cannot be rated, cause: " + e.Message);
            }
        }

        public void AddToFavourites(int routeId)
        {
            SetFavouriteRoute(routeId, OperationFavouriteType.Add);
        }

        public void RemoveFromFavourites(int routeId)
        {
            SetFavouriteRoute(routeId, OperationFavouriteType.Remove);
        }

        /// <summary>
        /// The favourite call, the detail refresh and the category refresh run in order, and the
        /// first exception skips the remaining steps.
        /// </summary>
        private async void SetFavouriteRoute(int routeId, OperationFavouriteType type)
        {
            try
            {
                await new ApiOperationFavourite(routeId, type).SendAsync().ConfigureAwait(false);
                await RefreshRouteDetail(routeId, CancellationToken.None);
                await RefreshCategories();
            }
            catch (Exception e)
            {
                log.Error(e, "Favourite route cannot be set, cause: " + e.Message);
            }
        }

        /// <summary>
        /// A stored position of 0 or less means NotRidden, at or beyond Length means Completed, and
        /// anything between means InProgress. For example, with Length 10000, 2500 gives InProgress
        /// and 10000 gives Completed. A route with no entry gets 0 saved for it and is reported as
        /// NotRidden.
        /// </summary>
        public RouteCompletion GetRouteCompletion(RouteInfoData routeInfo)
        {
            if (routeInfo == null)
            {
                return RouteCompletion.NotRidden;
            }

            var routeLastPositions = userManager.GetSettings().RouteLastPositions;

            if (routeLastPositions.ContainsKey(routeInfo.Id))
            {
                var lastPoint = routeLastPositions[routeInfo.Id];

                if (lastPoint <= 0)
                {
                    return RouteCompletion.NotRidden;
                }

                if (lastPoint >= routeInfo.Length)
                {
                    return RouteCompletion.Completed;
                }

                return RouteCompletion.InProgress;
            }

            userManager.Save(s => s.RouteLastPositions[routeInfo.Id] = 0);
            return RouteCompletion.NotRidden;
        }

        public float GetRouteProgress(RouteInfoData routeInfo)
        {
            if (routeInfo == null) return 0f;

            // Called for its side effect: it ensures RouteLastPositions holds an entry for this
            // route before GetProgress reads it.
            GetRouteCompletion(routeInfo);

            return routeInfo.GetProgress(userManager.GetSettings().RouteLastPositions);
        }

        /// <summary>
        /// Shared predicate for route lists and search results.
        /// </summary>
        private bool RouteFilter(RouteInfoData routeInfo)
        {
            return routeInfo.IsSuitableForSport(ActiveSportProfile);
        }

        public void ClearRouteCache()
        {
            // Unlike ClearCachedData, this leaves the base category data and the recommended cache
            // untouched.
            routeDao.Delete();
            detailCacheSync.SetExpiredAll();
        }

        protected override List<int> TryClearCachedData(bool force = false)
        {
            // Each id the base marks invalid is also expired in the detail cache.
            var markedInvalid = base.TryClearCachedData(force);

            foreach (var categoryId in markedInvalid)
            {
                detailCacheSync.SetExpired(categoryId);
            }

            return markedInvalid;
        }

        public override IReadOnlyList<CategoryData> GetCategories(out bool expired)
        {
            // Categories from the base are narrowed to those that suit the active profile; the
            // expired flag passes through.
            var categories = base.GetCategories(out expired).Where(category => category.IsSuitableForSport(ActiveSportProfile));
            return categories.ToList();
        }

        protected override void PublishMessageAfterRefreshCategories(IReadOnlyList<CategoryData> categories)
        {
            // Hook the base calls after refreshing categories, publishing the route-specific
            // message.
            messenger.PublishOnCurrentThread(new RouteCategoriesRefreshedMessage(categories));
        }

        protected override void PublishMessageAfterRefreshCategoriesByCategoryId(int categoryId,
            IReadOnlyList<RouteInfoData> itemsList)
        {
            // Hook the base calls after refreshing one category's items.
            messenger.PublishOnCurrentThread(new RoutesInfoRefreshedMessage(categoryId, itemsList));
        }
    }
}

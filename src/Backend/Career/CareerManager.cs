/*
 * Keeps a user's career data (info with points, FTP and level history, the level tree, a points
 * histogram and achievements) in memory and on disk through a CareerDao, and refreshes each part
 * from remote operations through four CacheSyncOne objects. Training sessions made by
 * CreateSession lay their unsaved points, FTP and achievement progress over deep copies returned
 * by the getters. While any session is active, the getters read the in-memory fields instead of
 * the caches. Activity send and import messages from the event aggregator move cache expirations
 * later, and a scheduler refreshes info and achievements when they have expired and no session
 * runs. Level lookups flatten the main-level tree into one sublevel list plus a map from sublevel
 * index to main-level index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.Common.Extensions;
using AiUnity.Common.Log;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Histogram;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Utils;
using Sydenor.Utils;

namespace Sydenor.Backend.Career
{
    public class CareerManager : EventAggregatorSubscriber, ICachedData, IDataEditable<CareerInfoData>, IRefreshable,
                                 IHandle<ActivitySendRefreshedMessage>, IHandle<ActivityImportRefreshedMessage>, 
                                 IHandle<ActivityUploadStatusMessage>, IHandle<ActivityProcessingMessage>,
                                 IUserMandatoryDataLoader
    {
        /// <summary>
        /// Used both to build the clock scheduler and as the retry delay when a scheduled refresh
        /// fails.
        /// </summary>
        private const int RefreshRepeatSeconds = 10;

        private static readonly NLogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// AppConfig.AlwaysSchedule swaps each span for a much shorter one: minutes or seconds
        /// instead of a day or twenty minutes.
        /// </summary>
        private static readonly TimeSpan CareerLevelsRefreshSpan = AppConfig.AlwaysSchedule ? TimeSpan.FromMinutes(1) : TimeSpan.FromDays(1);
        private static readonly TimeSpan CareerInfoRefreshSpan = AppConfig.AlwaysSchedule ? TimeSpan.FromSeconds(30) : TimeSpan.FromMinutes(20);
        private static readonly TimeSpan CareerAchievementsRefreshSpan = AppConfig.AlwaysSchedule ? TimeSpan.FromSeconds(30) : TimeSpan.FromMinutes(20);

        /// <summary>
        /// Keys are activity local ids. Values are UTC times after which that blocker counts as
        /// lapsed. While any blocker remains, HandleActivityUpload will not pull cache expirations
        /// forward.
        /// </summary>
        private readonly Dictionary<object, DateTime> careerInfoRefreshDisabledOn = new Dictionary<object, DateTime>();

        private readonly CareerDao careerDao;
        private readonly HttpRequestManager requestManager;
        private readonly IOAuthTokenProvider tokenProvider;
        /// <summary>
        /// Filled only by CreateSession and emptied by ClearSession or disposal. Its count alone
        /// decides IsSessionActive.
        /// </summary>
        private readonly HashSet<CareerTrainingSession> managedSessions = new HashSet<CareerTrainingSession>();

        /// <summary>
        /// levels holds every sublevel of the tree in tree order. mainLevelSublevelsMapping has the
        /// same length, and each entry is the index of the main level that owns that sublevel. For
        /// example, main levels with 3 and 2 sublevels give the mapping [0,0,0,1,1]. All three
        /// fields are replaced together in SaveInternal.
        /// </summary>
        private List<CareerLevelData> levels;
        private List<CareerMainLevelData> mainLevels;
        private List<int> mainLevelSublevelsMapping;
        private CareerInfoData infoInternal;
        private CareerHistogramData histogram;
        private List<CareerAchievementData> achievements;

        /// <summary>
        /// Long is applied when the last session ends or an activity starts sending. Short is
        /// applied once every activity blocker has cleared.
        /// </summary>
        public TimeSpan CacheRefreshDisabledLong { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan CacheRefreshDisabledShort { get; set; } = TimeSpan.FromSeconds(5);

        private readonly SchedulePolicyAsync careerScheduler;

        internal CacheSyncOne<List<CareerLevelData>> CareerLevelsCacheSync { get; }
        internal CacheSyncOne<CareerInfoData> CareerInfoCacheSync { get; }
        internal CacheSyncOne<List<CareerAchievementData>> CareerAchievementsCacheSync { get; }
        internal CacheSyncOne<CareerHistogramData> CareerHistogramCacheSync { get; }

        /// <summary>
        /// careerDao must exist before Init runs, because Init reads the stored snapshots from it.
        /// The scheduler is created last, after the caches it refreshes.
        /// </summary>
        public CareerManager(int userId, HttpRequestManager requestManager = null, IOAuthTokenProvider tokenProvider = null)
            : base(null, true)
        {
            this.requestManager = requestManager ?? IoC.Get<HttpRequestManager>();
            this.tokenProvider = tokenProvider ?? IoC.Get<IOAuthTokenProvider>();
            this.careerDao = new CareerDao(userId);

            // Each cache gets a getter for the in-memory field, an async refresh that fetches,
            // stores and announces the new value, and a refresh span.
            CareerLevelsCacheSync = new CacheSyncOne<List<CareerLevelData>>(
                GetCareerLevelsInternal, RefreshCareerLevels, CareerLevelsRefreshSpan);

            CareerInfoCacheSync = new CacheSyncOne<CareerInfoData>(
                GetCareerInfoInternal, RefreshCareerInfo, CareerInfoRefreshSpan);

            CareerAchievementsCacheSync = new CacheSyncOne<List<CareerAchievementData>>(
                GetCareerAchievementsInternal, RefreshCareerAchievements, CareerAchievementsRefreshSpan);

            // The histogram cache reuses the levels span, not a span of its own.
            CareerHistogramCacheSync = new CacheSyncOne<CareerHistogramData>(
                GetCareerHistogramInternal, RefreshCareerHistogram, CareerLevelsRefreshSpan);

            Init();
            
            // Scheduled runs happen through IRefreshable.RefreshAsync, which asks this policy to
            // run TryRefreshCareerCaches.
            careerScheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync(RefreshRepeatSeconds, TryRefreshCareerCaches);
        }

        public bool IsSessionActive => managedSessions.Count > 0;

        /// <summary>
        /// The session gets a status wrapper around this manager. Adding it to managedSessions
        /// makes IsSessionActive true, so the getters switch to the in-memory fields and cache
        /// refreshes are skipped.
        /// </summary>
        public CareerTrainingSession CreateSession()
        {
            var session = new CareerTrainingSession(new CareerManagerCareerStatus(this));
            session.CareerLevelChanged += OnCareerLevelChanged;
            session.AchievementCompleted += OnAchievementCompleted;
            managedSessions.Add(session);
            return session;
        }

        /// <summary>
        /// The info and achievements read here already include the overlay of every session still
        /// in managedSessions. Saving them makes those changes part of the stored base.
        /// ClearSession must run after the saves, or this session's points would no longer be in
        /// the overlay and would be lost.
        /// </summary>
        public bool SaveSession(CareerTrainingSession session)
        {
            if (!managedSessions.Contains(session))
            {
                return false;
            }
            SaveInternal(GetCareerInfo());
            SaveInternal(GetCareerAchievements());
            ClearSession(session);
            return true;
        }

        /// <summary>
        /// Nothing is saved, so the session's points and progress are dropped. Removing the last
        /// session still postpones cache refreshes, as in SaveSession.
        /// </summary>
        public bool DeleteSession(CareerTrainingSession session)
        {
            if (!managedSessions.Contains(session))
            {
                return false;
            }
            ClearSession(session);
            return true;
        }

        /// <summary>
        /// Maps the flat level index found for the current points to its main level. mainLevelIndex
        /// is set even when the result is null: when no level is found, the mapping has no entry,
        /// or the index falls outside mainLevels.
        /// </summary>
        public CareerMainLevelData FindCurrentMainLevel(out int mainLevelIndex)
        {
            var level = FindLevelByPoints(GetCurrentCareerPoints(), out int levelIndex);
            mainLevelIndex = GetMainLevelIndex(levelIndex);
            return !(level is null) && mainLevelIndex != -1 && mainLevelIndex <= mainLevels.Count - 1 ? mainLevels[mainLevelIndex] : null;
        }
        
        /// <summary>
        /// Fetches only what is missing: info when null, levels and achievements when null or
        /// empty. The token is checked between steps but not passed to the fetches. Cancellation
        /// and any other exception are logged and turn into false.
        /// </summary>
        public async Task<bool> MandatoryDataInit(CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                if (GetCareerInfo() == null)
                {
                    await GetFreshCareerInfoAsync();
                }

                ct.ThrowIfCancellationRequested();
                var careerLevels = GetCareerLevels();
                if (careerLevels == null || careerLevels.Count == 0)
                {
                    await GetFreshCareerLevelsAsync();
                }
                
                ct.ThrowIfCancellationRequested();
                var careerAchievements = GetCareerAchievements();
                if (careerAchievements == null || careerAchievements.Count == 0)
                {
                    await GetFreshCareerAchievementsAsync();
                }
                return true;
            }
            catch (OperationCanceledException oc)
            {
                Log.Info(oc, $"Mandatory data cannot be loaded, cause operation was canceled!");
                return false;
            }
            catch (Exception e)
            {
                Log.Error(e, $"Mandatory data cannot be loaded, cause: {e.Message}");
                return false;
            }
        }
        
        /// <summary>
        /// Achievements are not needed here, and an empty levels list counts as ready, unlike in
        /// MandatoryDataInit.
        /// </summary>
        public bool MandatoryDataReady => GetCareerInfo() != null && GetCareerLevels() != null;

        private int UserId => careerDao.UserId;

        public CareerInfoData GetCareerInfo()
        {
            // The deep copy lets the session overlay add points without changing the stored
            // object. The result is null when no info has been loaded.
            return TryIncludeSessionChanges((IsSessionActive ? GetCareerInfoInternal() : CareerInfoCacheSync.Get())?.DeepCopy(), managedSessions);
        }

        public async Task<CareerInfoData> GetFreshCareerInfoAsync()
        {
            CareerInfoCacheSync.SetExpired();
            return await CareerInfoCacheSync.GetFreshAsync().ConfigureAwait(false);
        }

        public CareerHistogramData GetCareerHistogram()
        {
            // Unlike info and achievements, the histogram is returned as stored, with no copy and
            // no session overlay.
            return IsSessionActive ? GetCareerHistogramInternal() : CareerHistogramCacheSync.Get();
        }

        public async Task<CareerHistogramData> GetFreshCareerHistogramAsync()
        {
            CareerHistogramCacheSync.SetExpired();
            return await CareerHistogramCacheSync.GetFreshAsync().ConfigureAwait(false);
        }

        public int GetCurrentLevelPercentile()
        {
            var info = GetCareerInfo();
            var histogram = GetCareerHistogram();
            // Uses overall points including active sessions, and returns -1 when either input is
            // missing.
            return info is null || histogram is null ? -1 : CalculateSydenorPointsPercentile(info.SydenorPointsOverall, histogram.Percentiles);
        }

        public float[] GetCareerLevelsDistribution()
        {
            var histogram = GetCareerHistogram();
            
            if (histogram?.Levels == null || histogram.Levels.Count == 0)
            {
                return null;
            }

            // Trailing zero buckets are trimmed. For example, [3,5,0,2,0,0] has its last nonzero
            // value at index 3 and yields [3,5,0,2]. If every bucket is zero, the index is -1 and
            // the result is an empty array, not null.
            int notZeroIndex = histogram.Levels.FindLastIndex(b => b != 0);
            return histogram.Levels.Take(notZeroIndex + 1).Select(b => (float) b).ToArray();
        }

        public IReadOnlyList<CareerLevelData> GetCareerLevels()
        {
            return GetCareerLevelsList();
        }

        public async Task<IReadOnlyList<CareerLevelData>> GetFreshCareerLevelsAsync()
        {
            CareerLevelsCacheSync.SetExpired();
            return await CareerLevelsCacheSync.GetFreshAsync();
        }

        public List<CareerAchievementData> GetCareerAchievements(Func<CareerAchievementData, bool> filter = null)
        {
            // The filter runs after the session overlay, so it sees in-session progress and
            // unlocks.
            var achievements = TryIncludeSessionChanges((IsSessionActive ? GetCareerAchievementsInternal() : CareerAchievementsCacheSync.Get())?.DeepCopy(), managedSessions);
            return filter != null && achievements != null ? achievements.Where(filter).ToList() : achievements;
        }

        public CareerAchievementData GetPreviousAchievement(CareerAchievementData achievement)
        {
            var allAchievements = GetCareerAchievements();
            // Follows the PreviousAchievementId link backwards. GetNextAchievement does the
            // reverse: it returns the first achievement whose PreviousAchievementId equals this
            // one's Id.
            return allAchievements is null || achievement is null || achievement.PreviousAchievementId == null
                ? null : allAchievements.Find(a => a.Id.Equals(achievement.PreviousAchievementId));
        }

        public CareerAchievementData GetNextAchievement(CareerAchievementData achievement)
        {
            var allAchievements = GetCareerAchievements();
            return achievement is null || allAchievements is null
                ? null
                : allAchievements.Find(a => a.PreviousAchievementId != null && a.PreviousAchievementId.Equals(achievement.Id));
        }

        public async Task<IReadOnlyList<CareerAchievementData>> GetFreshCareerAchievementsAsync()
        {
            CareerAchievementsCacheSync.SetExpired();
            return await CareerAchievementsCacheSync.GetFreshAsync();
        }

        public IReadOnlyList<CareerMainLevelData> GetMainLevels()
        {
            // Read straight from the field, bypassing the caches. It stays null until a level tree
            // has been parsed.
            return mainLevels;
        }

        /// <summary>
        /// These overloads use overall points including active sessions. When no info is loaded the
        /// points are -1, which SearchTheLevels rejects, so they return null.
        /// </summary>
        public CareerLevelData GetCurrentLevel()
        {
            return FindLevelByPoints(GetCurrentCareerPoints(), out _);
        }

        public CareerLevelData GetCurrentLevel(out int levelIndex)
        {
            return FindLevelByPoints(GetCurrentCareerPoints(), out levelIndex);
        }

        public CareerLevelData GetCurrentLevel(out int mainLevelIndex, out int sublevelIndex)
        {
            return FindLevelByPoints(GetCurrentCareerPoints(), out mainLevelIndex, out sublevelIndex);
        }

        public CareerLevelData GetLevelByPoints(int points)
        {
            return FindLevelByPoints(points, out _);
        }

        public CareerLevelData GetLevelByPoints(int points, out int levelIndex)
        {
            return FindLevelByPoints(points, out levelIndex);
        }

        public CareerLevelData GetLevelByPoints(int points, out int mainLevelIndex, out int sublevelIndex)
        {
            return FindLevelByPoints(points, out mainLevelIndex, out sublevelIndex);
        }

        public CareerMainLevelData GetCurrentMainLevel()
        {
            return FindCurrentMainLevel(out _);
        }

        public CareerMainLevelData GetCurrentMainLevel(out int mainLevelIndex)
        {
            return FindCurrentMainLevel(out mainLevelIndex);
        }

        public CareerLevelData GetNextLevel()
        {
            return FindNextLevelByPoints(GetCurrentCareerPoints(), out _);
        }

        public CareerLevelData GetNextLevel(out int nextLevelIndex)
        {
            return FindNextLevelByPoints(GetCurrentCareerPoints(), out nextLevelIndex);
        }

        public CareerLevelData GetNextLevelByPoints(int points)
        {
            return FindNextLevelByPoints(points, out _);
        }

        /// <summary>
        /// Returns null at the last main level, because there is no next one.
        /// </summary>
        public CareerMainLevelData GetNextMainLevel()
        {
            var level = FindLevelByPoints(GetCurrentCareerPoints(), out var levelIndex);
            if (level is null)
            {
                return null;
            }
            int mainLevelIndex = GetMainLevelIndex(levelIndex);
            return mainLevelIndex >= mainLevels.Count - 1 ? null : mainLevels[mainLevelIndex + 1];
        }
        
        /// <summary>
        /// The check is case-sensitive, so only ids that contain "mainlevel" exactly are treated as
        /// main levels.
        /// </summary>
        public CareerLevelCompletionData GetLevelHistory(string levelId)
        {
            if (levelId.Contains("mainlevel"))
            {
                return GetMainLevelHistory(levelId);
            }
            else
            {
                return GetSublevelHistory(levelId);
            }
        }

        public void UpdateCareerFtp(int ftp)
        {
            // Goes through Save, so it edits the stored base info. A session's higher FTP estimate
            // only appears in the overlaid copies.
            Save(s => s.CareerFtp = ftp);
        }

        public void Save(Action<CareerInfoData> changeAction)
        {
            SaveIf(s =>
            {
                changeAction(s);
                return true;
            });
        }

        /// <summary>
        /// Works on the stored object itself, not an overlaid copy, so session points are never
        /// saved by accident. Because it is not a copy, changes made by a func that then returns
        /// false stay on the in-memory info without being persisted. With no info yet, a new blank
        /// CareerInfoData is used.
        /// </summary>
        public void SaveIf(Func<CareerInfoData, bool> changeValuesFunc)
        {
            var info = GetCareerInfoInternal() ?? new CareerInfoData();
            if (!changeValuesFunc(info))
                return;

            SaveInternal(info);
        }

        /// <summary>
        /// Drops the in-memory fields and everything the DAO stores, forgets activity blockers, and
        /// expires every cache so the next access fetches again.
        /// </summary>
        public void ClearCachedData()
        {
            infoInternal = null;
            levels = null;
            mainLevels = null;
            histogram = null;
            careerDao.RemoveAll();

            careerInfoRefreshDisabledOn.Clear();
            SetCacheExpired();
        }

        public void SetCacheExpired()
        {
            CareerLevelsCacheSync.SetExpired();
            CareerInfoCacheSync.SetExpired();
            CareerAchievementsCacheSync.SetExpired();
            CareerHistogramCacheSync.SetExpired();
        }

        /// <summary>
        /// Adds to both overall and spendable points in the stored base and persists the result.
        /// </summary>
        internal void AddSydenorPoints(int sydenorPointsToAdd)
        {
            Save(s =>
            {
                s.SydenorPointsOverall = s.SydenorPointsOverall + sydenorPointsToAdd;
                s.SydenorPointsSpendable = s.SydenorPointsSpendable + sydenorPointsToAdd;
            });
        }

        /// <summary>
        /// Needs exactly 100 entries. The leading count of entries at or above the points only
        /// marks a boundary when the list is in descending order. For example, if the first 30
        /// entries are at least the points, index is 30 and the result is 70. If no entry reaches
        /// the points, index is 0 and the result 100 is capped to 99.
        /// </summary>
        internal int CalculateSydenorPointsPercentile(int sydenorPoints, List<double> percentiles)
        {
            if (percentiles is null || percentiles.Count != 100 || sydenorPoints < 0)
            {
                return -1;
            }

            if (sydenorPoints == 0)
            {
                return 0;
            }

            int index = percentiles.TakeWhile(p => p >= sydenorPoints).Count();
            return Math.Min(percentiles.Count - index, 99);
        }

        protected override void DoDisposeManaged()
        {
            // Emptying the set makes IsSessionActive false for any later calls.
            managedSessions.ForEach(s => s.CareerLevelChanged -= OnCareerLevelChanged);
            managedSessions.Clear();
        }

        /// <summary>
        /// Restores the stored snapshots. A missing one leaves its field null. The tree is parsed
        /// with saveToDao false because it just came from the DAO. A null tree leaves the level
        /// fields null.
        /// </summary>
        private void Init()
        {
            var info = careerDao.LoadCareerInfoData();
            if (info != null)
            {
                infoInternal = info;
            }

            var careerHistogram = careerDao.LoadCareerHistogram();
            if (careerHistogram != null)
            {
                histogram = careerHistogram;
            }

            var localTree = careerDao.LoadCareerLevelsTree();
            ParseCareerLevelTree(localTree, false, out _);

            var localAchievements = careerDao.LoadCareerAchievements();
            if (localAchievements != null)
            {
                achievements = localAchievements;
            }
        }

        /// <summary>
        /// A result that arrives after disposal is discarded. A null response is not saved, but the
        /// refreshed message is still published with null, and the value goes back to the cache.
        /// </summary>
        private async Task<CareerInfoData> RefreshCareerInfo()
        {
            var info = await new CareerInfoApiGatewayOperation(CancellationToken.None).SendAsync(requestManager, QueueId.ServiceRequests);
            if (Disposed)
            {
                return null;
            }
            if (info != null)
            {
                SaveInternal(info);
            }
            messenger.PublishOnCurrentThread(new CareerInfoRefreshedMessage(info));
            return info;
        }
        
        private CareerInfoData GetCareerInfoInternal()
        {
            return infoInternal;
        }

        private async Task<List<CareerLevelData>> RefreshCareerLevels()
        {
            // The CDN tree is flattened and persisted. The flat list is both published and handed
            // to the cache.
            var tree = await new CareerLevelsCdnOperation(default(CancellationToken)).SendAsync(requestManager, QueueId.ServiceRequests).ConfigureAwait(false);
            if (Disposed)
            {
                return null;
            }

            List<CareerLevelData> levelsList = null;
            if (tree != null)
            {
                ParseCareerLevelTree(tree, true, out levelsList);
            }
            messenger.PublishOnCurrentThread(new CareerLevelsRefreshedMessage(levelsList));
            return levelsList;
        }

        private List<CareerLevelData> GetCareerLevelsInternal()
        {
            return levels;
        }

        private async Task<CareerHistogramData> RefreshCareerHistogram()
        {
            // This request uses QueueId.Main, while the other refreshes use ServiceRequests.
            CareerHistogramData careerHistogramData =
                await new CareerHistogramApiGatewayOperation(CancellationToken.None).SendAsync(requestManager, QueueId.Main);
            if (Disposed)
            {
                return null;
            }

            if (careerHistogramData != null)
            {
                SaveInternal(careerHistogramData);
            }

            messenger.PublishOnCurrentThread(new CareerHistogramRefreshedMessage(careerHistogramData));
            return careerHistogramData;
        }

        private CareerHistogramData GetCareerHistogramInternal()
        {
            return histogram;
        }

        private async Task<List<CareerAchievementData>> RefreshCareerAchievements()
        {
            // The request is keyed by the token provider's FirebaseUid, while the published
            // message carries the DAO's UserId.
            var freshAchievements = await new CareerAchievementsApiGatewayOperation(tokenProvider.FirebaseUid, CancellationToken.None).SendAsync(requestManager, QueueId.ServiceRequests);
            if (Disposed)
            {
                return null;
            }
            if (freshAchievements != null)
            {
                SaveInternal(freshAchievements);
            }
            messenger.PublishOnCurrentThread(new CareerAchievementsRefreshedMessage(freshAchievements, UserId));
            return freshAchievements;
        }

        private List<CareerAchievementData> GetCareerAchievementsInternal()
        {
            return achievements;
        }

        /// <summary>
        /// -1 is the "no info" sentinel that the level searches and GetCurrentProgress test for.
        /// </summary>
        private int GetCurrentCareerPoints()
        {
            var info = GetCareerInfo();
            return info?.SydenorPointsOverall ?? -1;
        }
        
        /// <summary>
        /// sublevelIndex is the level's position inside its main level. For example, with the
        /// mapping [0,0,0,1,1], flat index 4 gives main level 1 and sublevel index 1. The local
        /// copy keeps the bounds check and the indexing on the same list even if a refresh replaces
        /// mainLevels in between.
        /// </summary>
        private CareerLevelData FindLevelByPoints(int points, out int mainLevelIndex, out int sublevelIndex)
        {
            var level = FindLevelByPoints(points, out int levelIndex);
            mainLevelIndex = GetMainLevelIndex(levelIndex);
            List<CareerMainLevelData> localMainLevels = mainLevels;
            if (mainLevelIndex == -1 || mainLevelIndex > localMainLevels.Count - 1)
            {
                sublevelIndex = -1;
                return null;
            }
            CareerMainLevelData mainLevel = localMainLevels[mainLevelIndex];
            sublevelIndex = mainLevel.Sublevels.IndexOf(level);
            return level;
        }
        
        private CareerLevelData FindLevelByPoints(int points, out int index)
        {
            var careerLevels = GetCareerLevelsList();
            index = SearchTheLevels(careerLevels, points);
            return index == -1 || index > careerLevels.Count - 1 ? null : careerLevels[index];
        }
        
        /// <summary>
        /// Returns null at the top level or when no level matches. Points below the first threshold
        /// clamp to index 0, so the next level is then index 1.
        /// </summary>
        private CareerLevelData FindNextLevelByPoints(int points, out int nextLevelIndex)
        {
            var careerLevels = GetCareerLevelsList();
            int index = SearchTheLevels(careerLevels, points);
            if (index == -1 || index >= careerLevels.Count - 1)
            {
                nextLevelIndex = -1;
                return null;
            }
    
            nextLevelIndex = index + 1;
            return careerLevels[nextLevelIndex];
        }

        /// <summary>
        /// During a session this reads the raw field, so level lookups do not wait on or start a
        /// cache refresh.
        /// </summary>
        private List<CareerLevelData> GetCareerLevelsList()
        {
            return IsSessionActive ? GetCareerLevelsInternal() : CareerLevelsCacheSync.Get();
        }
        
        private int GetMainLevelIndex(int sublevelIndex)
        {
            if (sublevelIndex == -1 || sublevelIndex > mainLevelSublevelsMapping.Count - 1)
            {
                return -1;
            }
            return mainLevelSublevelsMapping[sublevelIndex];
        }
        
        /// <summary>
        /// The flat list is only correct for the binary search if main levels and their sublevels
        /// arrive in ascending point order. A null tree yields an empty list and returns before
        /// SaveInternal, so the current fields are kept.
        /// </summary>
        private void ParseCareerLevelTree(List<CareerMainLevelData> careerLevelsTree, bool saveToDao, out List<CareerLevelData> levelsList)
        {
            levelsList = new List<CareerLevelData>();
            var levelsMapping = new List<int>();
            
            if (careerLevelsTree is null) return;
            
            for (int i = 0; i < careerLevelsTree.Count; i++)
            {
                var mainLevel = careerLevelsTree[i];
                levelsList.AddRange(mainLevel.Sublevels);
                levelsMapping.AddRange(Enumerable.Repeat(i, mainLevel.Sublevels.Count));
            }

            SaveInternal(levelsList, careerLevelsTree, levelsMapping, saveToDao);
        }

        /// <summary>
        /// Duration is the time between reaching the level before this one in the flat list, when
        /// GetPrevious yields one, and reaching this level. Both times come from info.History,
        /// which is keyed by level id.
        /// </summary>
        private CareerLevelCompletionData GetSublevelHistory(string levelId)
        {
            var info = GetCareerInfo();
            var levelsList = GetCareerLevelsList();
            if (info is null || levelsList is null)
            {
                return null;
            }

            var completionData = GetCareerLevelCompletionData(info, levelId);
            if (completionData is null)
            {
                return null;
            }

            FindLevelById(levelId, levelsList, out int index);
            var previousLevel = levelsList.GetPrevious(index); 
            if (previousLevel != null && info.History.TryGetValue(previousLevel.Id, out var reachedDate))
            {
                completionData.Duration = completionData.ReachedAt - reachedDate;
            }
            return completionData;
        }
        
        /// <summary>
        /// A main level counts as reached when its first sublevel is reached. Its duration is
        /// measured from the first sublevel of the previous main level.
        /// </summary>
        private CareerLevelCompletionData GetMainLevelHistory(string levelId)
        {
            var info = GetCareerInfo();
            if (info is null || mainLevels is null)
            {
                return null;
            }
            var mainLevel = FindLevelById(levelId, mainLevels, out int mainLevelIndex);
            var completionData = GetCareerLevelCompletionData(info, mainLevel.Sublevels[0].Id);
            if (completionData is null)
            {
                return null;
            }

            var previousLevel = mainLevels.GetPrevious(mainLevelIndex);
            if (previousLevel != null && info.History.TryGetValue(previousLevel.Sublevels[0].Id, out var reachedDate))
            {
                completionData.Duration = completionData.ReachedAt - reachedDate;
            }
            return completionData;
        }

        /// <summary>
        /// Once the last session leaves, all caches are postponed to CacheRefreshDisabledLong from
        /// now.
        /// </summary>
        private void ClearSession(CareerTrainingSession session)
        {
            session.CareerLevelChanged -= OnCareerLevelChanged;
            session.AchievementCompleted -= OnAchievementCompleted;
            managedSessions.Remove(session);

            if (!IsSessionActive)
            {
                SetCacheExpirationAt(DateTime.UtcNow.Add(CacheRefreshDisabledLong));
            }
        }
        
        /// <summary>
        /// Id matching ignores case, and the first match wins.
        /// </summary>
        private static T FindLevelById<T>(string levelId, List<T> list, out int index) where T: CareerLevelBase
        {
            index = -1;
            if (list is null)
            {
                return null;
            }
            index = list.FindIndex(level => level.Id.Equals(levelId, StringComparison.OrdinalIgnoreCase));
            return index == -1 || index > list.Count - 1 ? null : list[index];
        }
        
        private static CareerLevelCompletionData GetCareerLevelCompletionData(CareerInfoData info, string levelId)
        {
            if (!info.History.TryGetValue(levelId, out var completionDate))
            {
                return null;
            }

            return new CareerLevelCompletionData() { LevelId = levelId, ReachedAt = completionDate };
        }

        private static int SearchTheLevels(List<CareerLevelData> careerLevels, int points)
        {
            // Negative points, including the -1 sentinel from GetCurrentCareerPoints, give -1 and
            // so no level.
            if (careerLevels is null || points < 0)
            {
                return -1;
            }
            var levelToFind = new CareerLevelData {SydenorPoints = points};
            int index = careerLevels.BinarySearch(levelToFind, new CareerLevelComparer());
            // Levels must be sorted by SydenorPoints ascending. An inexact match takes the level
            // just below the points. Example: thresholds [0,100,250] and 180 points give ~index 2,
            // so level 1. Points below the first threshold clamp to 0.
            return index >= 0 ? index : Math.Max(~index - 1, 0);
        }

        /// <summary>
        /// Mutates the deep copy it is given. The AppConfig coefficient override applies even when
        /// no session runs. Session points are summed as doubles and rounded once before being
        /// added to both overall and spendable. FTP becomes the larger of the stored value and the
        /// highest session estimate, truncated to int.
        /// </summary>
        private static CareerInfoData TryIncludeSessionChanges(CareerInfoData source, HashSet<CareerTrainingSession> sessions)
        {
            if (source is null)
            {
                return null;
            }

            if (!Double.IsNaN(AppConfig.CareerPointsCoefficient))
            {
                source.SydenorPointsCoefficient = AppConfig.CareerPointsCoefficient;
            }

            if (sessions.IsNullOrEmpty())
            {
                return source;
            }
            double sessionsPointsSum = sessions.Sum(s => s.SydenorPoints);
            source.SydenorPointsOverall += CareerHelper.RoundSydenorPoints(sessionsPointsSum);
            source.SydenorPointsSpendable += CareerHelper.RoundSydenorPoints(sessionsPointsSum);
            source.CareerFtp = Math.Max(source.CareerFtp, (int) sessions.Max(s => s.EstimatedFtp));
            return source;
        }

        /// <summary>
        /// Only achievements not yet completed in the source are changed. A completed copy's
        /// UnlockedAt replaces the source's when the source still holds DateTime.MinValue or the
        /// copy's time is earlier, so the earliest unlock across sessions wins.
        /// </summary>
        internal static List<CareerAchievementData> TryIncludeSessionChanges(List<CareerAchievementData> achievementsSource, HashSet<CareerTrainingSession> sessions)
        {
            if (sessions.IsNullOrEmpty() || achievementsSource is null)
            {
                return achievementsSource;
            }

            foreach (var achievement in achievementsSource.Where(a => !a.IsCompleted()))
            {
                // This query is deferred, so it runs again at each enumeration, once in ForEach
                // and again below. It gives the same items each time because the sessions are not
                // changed in between.
                var completedVersions = sessions.Select(s => s.CompletedAchievements.FirstOrDefault(a => a.Id.Equals(achievement.Id)));

                completedVersions.ForEach(a =>
                {
                    if (a is null)
                    {
                        return;
                    }
                    if (achievement.UnlockedAt == DateTime.MinValue || a.UnlockedAt < achievement.UnlockedAt)
                    {
                        achievement.UnlockedAt = a.UnlockedAt;
                    }
                });

                // When the achievement now reports completed after UnlockedAt was copied, its goal
                // progress is taken from the session copy that set that unlock time.
                if (achievement.IsCompleted())
                {
                    achievement.GoalsProgress = completedVersions.Where(a => a != null && a.UnlockedAt == achievement.UnlockedAt).First().GoalsProgress;
                }
                
                if (!achievement.GoalsProgress.IsNullOrEmpty())
                {
                    foreach (var goal in achievement.GoalsProgress)
                    {
                        // Each goal's session increments are looked up by goal name and summed
                        // over all sessions. updatedAt ends up as the earliest StartTimeUtc among
                        // sessions that had an increment. For example, a goal at 10 with
                        // increments 3 and 5 becomes 18.
                        double initialValue = goal.Value;
                        DateTime updatedAt = DateTime.MinValue;
                        double sessionValue = sessions.Sum(s =>
                        {
                            if (s.GoalsIncrements.IsNullOrEmpty())
                            {
                                return 0;
                            }
                            bool found = s.GoalsIncrements.TryGetValue(goal.Id.ToAchievementGoalName(), out var increment);
                            if (found)
                            {
                                if (updatedAt == DateTime.MinValue || updatedAt > s.StartTimeUtc)
                                {
                                    updatedAt = s.StartTimeUtc;
                                }
                            }
                            return !found ? 0 : increment.Value;
                        });

                        // An open achievement gets the summed increments, and is marked started at
                        // the earliest contributing session if its value rose. A completed one
                        // only has StartedAt moved to that earlier session start.
                        if (!achievement.IsCompleted())
                        {
                            goal.Value += sessionValue;
                            if (!achievement.IsStarted() && goal.Value > initialValue)
                            {
                                achievement.StartedAt = updatedAt;
                            }
                        }
                        else
                        {
                            if (!achievement.IsStarted() || (updatedAt != DateTime.MinValue && updatedAt < achievement.StartedAt))
                                achievement.StartedAt = updatedAt;
                        }
                    }
                }
            }
            return achievementsSource;
        }
        
        /// <summary>
        /// Info and achievements take the new time outright, even if it is earlier. Levels and
        /// histogram are only pushed later, never earlier, so their longer spans are not cut short.
        /// </summary>
        private void SetCacheExpirationAt(DateTime expiration)
        {
            CareerInfoCacheSync.SetExpiration(expiration);
            CareerAchievementsCacheSync.SetExpiration(expiration);
            if (CareerLevelsCacheSync.GetExpiration() < expiration)
            {
                CareerLevelsCacheSync.SetExpiration(expiration);
            }
            if (CareerHistogramCacheSync.GetExpiration() < expiration)
            {
                CareerHistogramCacheSync.SetExpiration(expiration);
            }
        }

        private void CheckCareerInfoRefreshBlockers()
        {
            // ToArray collects the lapsed blockers first, because removing entries from a
            // Dictionary while enumerating it would throw.
            var expiredBlockers = careerInfoRefreshDisabledOn.Where(b => DateTime.UtcNow > b.Value).ToArray();
            expiredBlockers.ForEach(b => careerInfoRefreshDisabledOn.Remove(b.Key));
        }

        /// <summary>
        /// Persists before updating the field. The DAO and memory then agree unless the save
        /// throws, in which case the field keeps its old value.
        /// </summary>
        private void SaveInternal(CareerInfoData info)
        {
            careerDao.Save(info);
            infoInternal = info;
        }

        private void SaveInternal(List<CareerLevelData> levelsList, List<CareerMainLevelData> careerLevelsTree, List<int> levelsMapping, bool saveToDao)
        {
            levels = levelsList;
            mainLevelSublevelsMapping = levelsMapping;
            mainLevels = careerLevelsTree;
            if (saveToDao)
            {
                careerDao.Save(careerLevelsTree);
            }
        }

        private void SaveInternal(CareerHistogramData careerHistogram)
        {
            careerDao.Save(careerHistogram);
            histogram = careerHistogram;
        }

        private void SaveInternal(List<CareerAchievementData> freshAchievements)
        {
            careerDao.Save(freshAchievements);
            achievements = freshAchievements;
        }

        /// <summary>
        /// Stamps the reach time on the stored info, not an overlaid copy, and persists it.
        /// GetLevelHistory later turns these stamps into durations. Nothing happens when no info is
        /// loaded.
        /// </summary>
        private void UpdateCareerHistory(CareerLevelBase reachedLevel)
        {
            if (reachedLevel is null)
            {
                return;
            }

            var info = GetCareerInfoInternal();
            if (info is null)
            {
                return;
            }

            info.History ??= new SortedDictionary<string, DateTime>();
            info.History[reachedLevel.Id] = DateTime.UtcNow;
            SaveInternal(info);
        }

        private void OnCareerLevelChanged(object sender, CareerLevelChange e)
        {
            UpdateCareerHistory(e.NewLevel);
            messenger.PublishOnCurrentThread(new CareerLevelChangedMessage(UserId, e));
        }

        /// <summary>
        /// Returns the fraction of the way from the current level's threshold to the next one. For
        /// example, with thresholds 100 and 250 and 180 points, the usual inverse lerp gives
        /// (180-100)/150 ≈ 0.53. At the top level it returns 0. It returns -1 when there are no
        /// points or no level.
        /// </summary>
        public float GetCurrentProgress()
        {
            int currentPoints = GetCurrentCareerPoints();
            if (currentPoints == -1)
            {
                return -1;
            }
            
            CareerLevelData currentLevel = GetCurrentLevel();
            if (currentLevel is null)
            {
                return -1;
            }
            CareerLevelData nextLevel = GetNextLevel();
            if (nextLevel is null)
            {
                return 0;
            }
            return VTMath.InverseLerp(currentLevel.SydenorPoints, nextLevel.SydenorPoints, currentPoints);
        }

        private void OnAchievementCompleted(object sender, CareerAchievementData completedAchievement)
        {
            Log.Info($"Achievement {completedAchievement.Id} has been completed!");
            messenger.PublishOnCurrentThread(new CareerAchievementCompletedMessage(completedAchievement));
        }

        /// <summary>
        /// Only the Sending state with a local id counts. Each such message renews that activity's
        /// blocker to the long delay and, without a session, postpones every cache to the same
        /// time.
        /// </summary>
        private void HandleActivitySend(ActivitySendState state, object localId)
        {
            if (localId is null || state != ActivitySendState.Sending)
            {
                return;
            }

            var expiration = DateTime.UtcNow.Add(CacheRefreshDisabledLong);
            careerInfoRefreshDisabledOn[localId] = expiration;
            if (!IsSessionActive)
            {
                SetCacheExpirationAt(expiration);
            }
        }

        /// <summary>
        /// Any state other than Importing releases that activity's blocker. Lapsed blockers are
        /// then purged. When none remain and no session runs, all caches become due after the short
        /// delay.
        /// </summary>
        private void HandleActivityUpload(ActivityImportState state, object localId)
        {
            if (localId != null && state != ActivityImportState.Importing)
            {
                careerInfoRefreshDisabledOn.Remove(localId);
            }
            
            CheckCareerInfoRefreshBlockers();

            if (careerInfoRefreshDisabledOn.Count == 0 && !IsSessionActive)
            {
                SetCacheExpirationAt(DateTime.UtcNow.Add(CacheRefreshDisabledShort));
            }
        }

        /// <summary>
        /// A null message maps to the Error state, which HandleActivitySend ignores.
        /// </summary>
        void IHandle<ActivitySendRefreshedMessage>.Handle(ActivitySendRefreshedMessage message)
        {
            HandleActivitySend(message?.State ?? ActivitySendState.Error, message?.LocalId);
        }

        void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            HandleActivitySend(message?.State ?? ActivitySendState.Error, message?.ActivityLocalId);
        }

        void IHandle<ActivityImportRefreshedMessage>.Handle(ActivityImportRefreshedMessage message)
        {
            // A null message still reaches HandleActivityUpload with a null id, so the blocker
            // purge and the possible short expiration still run.
            HandleActivityUpload(message?.Import?.State ?? default, message?.LocalId);
        }

        void IHandle<ActivityProcessingMessage>.Handle(ActivityProcessingMessage message)
        {
            HandleActivityUpload(message?.State ?? ActivityImportState.None, message?.ActivityLocalId);
        }

        async Task IRefreshable.RefreshAsync()
        {
            await careerScheduler.RunIfScheduled(CancellationToken.None);
        }

        /// <summary>
        /// Only info and achievements are refreshed on this scheduled path, and both run at once.
        /// If either fails, the next run is scheduled after RefreshRepeatSeconds.
        /// </summary>
        private async Task<ScheduledActionResult> TryRefreshCareerCaches(CancellationToken a)
        {
            var refreshes = new List<Task<bool>> {
                TryRefreshCache(CareerInfoCacheSync), 
                TryRefreshCache(CareerAchievementsCacheSync)
            };
            await Task.WhenAll(refreshes);
            foreach (var refresh in refreshes)
            {
                if (!refresh.Result)
                {
                    return ScheduledActionResultFactory.FailedWithCustomSchedule(RefreshRepeatSeconds);
                }
            }

            return ScheduledActionResultFactory.Successful;
        }

        /// <summary>
        /// A cache that has not expired, or any cache during a session, counts as a success without
        /// a request. Exceptions from the fetch are swallowed and reported as false.
        /// </summary>
        private async Task<bool> TryRefreshCache<T>(CacheSyncOne<T> cache)
        {
            if (cache.IsExpired() && !IsSessionActive)
            {
                try
                {
                    await cache.GetFreshAsync();
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

/*
 * Keeps the logged-in user's profile and settings in memory, persists them through UserDao and
 * syncs the profile with the server through a CacheSyncOne. That cache reads the in-memory copy
 * and fetches from the API once the sync span lapses. A local edit loads the stored user, applies
 * a callback, stamps LastUpdate, saves the result and then starts a fresh server fetch. When a
 * fetch finds local data newer than the server's LastUpdate, a fixed set of local profile fields
 * wins and is pushed back with a PUT. Message handlers record ANT usage in settings and bring the
 * cache expiry forward after successful activity imports and uploads.
 */
using System;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Api;
using Sydenor.Backend.Device;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription.TrialExtension;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;

namespace Sydenor.Backend.User
{
    public class UserManager : EventAggregatorSubscriber, IUserManager, IRefreshable, IDataEditable<UserSettingsData>,
                               IDataEditable<UserData>, ICachedData, IHandle<DeviceAdapterStateChangedMessage>,
                               IHandle<ActivityImportRefreshedMessage>, IHandle<ActivityUploadStatusMessage>
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// The cache lifetime is one minute when AppConfig forces API refreshes, and two hours
        /// otherwise.
        /// </summary>
        private static readonly TimeSpan UserSyncSpan = AppConfig.AlwaysRefreshFromApi ? TimeSpan.FromMinutes(1) : TimeSpan.FromHours(2);

        public const int MinimumUserAge = 15;

        private readonly UserDao userDao;
        private readonly int userId;

        private readonly object userLock = new object();
        /// <summary>
        /// Throttles background refresh attempts, and is reset after a successful fetch.
        /// </summary>
        private readonly ExpRetryCheck userRefreshCheck = new ExpRetryCheck(2, 7);

        private readonly object settingsLock = new object();

        private UserData user;

        private readonly CacheSyncOne<UserData> cacheSyncUser;

        private UserSettingsData settings;

        /// <summary>
        /// Marked volatile because the fetch path sets it after ConfigureAwait(false), while
        /// RefreshAsync may read it on another thread.
        /// </summary>
        private volatile bool requestInProgress;

        private readonly HttpRequestManager requestManager;

        /// <summary>
        /// When isUserFresh is true the cache is marked fresh, so RefreshAsync's expiry check skips
        /// fetching until that freshness lapses.
        /// </summary>
        public UserManager(UserData user, bool isUserFresh) : base(null, true)
        {
            this.user = user ?? throw new ArgumentNullException(nameof(user));
            userId = user.Id;

            userDao = IoC.Get<UserDao>();
            requestManager = IoC.Get<HttpRequestManager>();
            
            cacheSyncUser = new CacheSyncOne<UserData>(GetUserFromCache, GetUserFromApi, UserSyncSpan);
            
            if (isUserFresh)
            {
                cacheSyncUser.SetFresh();
            }
        }

        /// <summary>
        /// Clears the in-memory user and expires the cache, then notifies listeners and deletes
        /// every stored user directory.
        /// </summary>
        public void ClearCachedData()
        {
            user = null;
            cacheSyncUser.SetExpired();
            messenger.BeginPublishOnUIThread(new UserManagerDataClearedMessage());
            userDao.RemoveAll();
        }

        public UserData GetUser()
        {
            return GetUserFromCache();
        }

        public async Task<int> GetEstimatedUserFtp()
        {
            var apiOperationGetEstimatedUserFtp = new ApiOperationGetEstimatedUserFtp();

            return await apiOperationGetEstimatedUserFtp.SendAsync(false);
        }

        private UserData LoadUser(int id)
        {
            return userDao.Load(id);
        }

        public void Save(Action<UserData> dataActions)
        {
            SaveIf(s =>
            {
                dataActions.Invoke(s);
                return true;
            });
        }

        /// <summary>
        /// Works on a copy freshly loaded from storage, not on the in-memory user. If the load
        /// returns null or the callback returns false, nothing is saved or published. After saving,
        /// the cache is expired and a fetch is started without awaiting it, so DoGetUserFromApi
        /// sees the newer LastUpdate and keeps the edit.
        /// </summary>
        public void SaveIf(Func<UserData, bool> dataActionsFunc)
        {
            var user = LoadUser(userId);
            if (user == null || !dataActionsFunc(user))
            {
                return;
            }

            // Stamping before the save makes the local LastUpdate newer than the server's, which
            // is how DoGetUserFromApi recognises an unsynced edit.
            user.SetLastUpdateAsLocallyChanged();
            lock (userLock)
            {
                this.user = user;
                userDao.Save(this.user);
            }
            
            cacheSyncUser.SetExpired();
            // Fire-and-forget, so the caller does not wait for the server round trip.
            _ = cacheSyncUser.GetFreshAsync();
            messenger.PublishOnUIThread(new UserDataChangedMessage(this.user));
        }

        public Task<UserData> RefreshUser()
        {
            cacheSyncUser.SetExpired();
            
            return cacheSyncUser.GetFreshAsync();
        }

        /// <summary>
        /// Loads settings lazily on first use, creating unsaved defaults if none are stored; later
        /// calls return the same instance until SaveIf replaces it.
        /// </summary>
        public UserSettingsData GetSettings()
        {
            lock (settingsLock)
            {
                if (settings == null)
                {
                    settings = LoadSettings(userId);
                }

                return settings;
            }
        }

        private UserSettingsData LoadSettings(int id)
        {
            return userDao.LoadSettings(id, true);
        }

        private UserData GetUserFromCache()
        {
            lock (userLock)
            {
                return user;
            }
        }

        private async Task<UserData> GetUserFromApi()
        {
            // The flag lets RefreshAsync skip overlapping fetches. It is cleared even if the fetch
            // throws.
            requestInProgress = true;
            try
            {
                return await DoGetUserFromApi().ConfigureAwait(false);
            }
            finally
            {
                requestInProgress = false;
            }
        }

        /// <summary>
        /// Returns null without touching any state when the API returns nothing or a different user
        /// id.
        /// </summary>
        private async Task<UserData> DoGetUserFromApi()
        {
            var apiOperationGetUser = new ApiOperationGetUser();

            var response = await apiOperationGetUser.SendAsync(false).ConfigureAwait(false);
            
            if (response == null)
            {
                return null;
            }
            
            if (response.Id != userId)
            {
                log.Error($"Downloaded user has wrong logged user id: {userId}, downloaded id: {response.Id}");
                return null;
            }

            var hasNewerLocalData = false;
            UserData merged;
            lock (userLock)
            {
                // Strictly newer local data wins. For example, a local LastUpdate of 1005 against
                // a server value of 1000 copies the local profile fields onto the response, keeps
                // 1005 and schedules a PUT. When the local stamp is equal or older, the server
                // copy replaces the user outright.
                if (user != null && user.LastUpdate > response.LastUpdate)
                {
                    UpdateFreshUserWithLocalData(response); // the response user data should not be used unless LastUpdate equals
                    response.LastUpdate = user.LastUpdate;
                    hasNewerLocalData = true;
                }

                user = response;
                // Records when this server copy was received.
                UpdateUserSubscriptionTimestamp();
                userDao.Save(user);
                merged = user;
            }

            if (hasNewerLocalData)
            {
                // The PUT runs on a pool thread outside the lock, using the merged instance that
                // is now also the held user.
                _ = Task.Run(() => SendUserUpdate(merged));
            }
            
            if (log.IsDebugEnabled)
            {
                log.Debug($"User {userId} refreshed.");
            }

            messenger.PublishOnCurrentThread(new UserRefreshedMessage(user));

            return user;
        }

        private void UpdateUserSubscriptionTimestamp()
        {
            user.Subscription.LastServerUpdate = DateTimeUtils.UnixTime;
        }
        
        /// <summary>
        /// Only these fields carry over from local data; every other field comes from the server.
        /// </summary>
        private void UpdateFreshUserWithLocalData(UserData freshUser)
        {
            freshUser.Gender = user.Gender;
            freshUser.Weight = user.Weight;
            freshUser.Height = user.Height;
            freshUser.Ftp = user.Ftp;
            freshUser.SkinColor = user.SkinColor;
            freshUser.JerseyId = user.JerseyId;
            freshUser.JerseyColor = user.JerseyColor;
            freshUser.DashboardTutorialCompleted = user.DashboardTutorialCompleted;
            freshUser.RideTutorialCompleted = user.RideTutorialCompleted;
        }
        
        /// <summary>
        /// A non-positive result is treated as failure and changes nothing. The server's stamp is
        /// adopted only if no local edit has changed LastUpdate in the meantime.
        /// </summary>
        private async Task SendUserUpdate(UserData updateUser)
        {
            var apiOperationPutUser = new ApiOperationPutUser(updateUser);
            var lastUpdate = await apiOperationPutUser.SendAsync(false).ConfigureAwait(false);
            if (lastUpdate <= 0)
            {
                return;
            }

            lock (userLock)
            {
                if (user.LastUpdate != updateUser.LastUpdate)
                {
                    return; // other changes were made before the response
                }
                
                user.LastUpdate = lastUpdate;
                userDao.Save(user);
            }
        }

        /// <summary>
        /// Records the first time an ANT adapter turns on. Returning false once the flag is already
        /// set avoids a redundant save and change message, while the assignment expression returns
        /// true the first time.
        /// </summary>
        void IHandle<DeviceAdapterStateChangedMessage>.Handle(DeviceAdapterStateChangedMessage message)
        {
            if (message.ConnectionInterface == ConnectionInterface.ANT && message.State == DeviceAdapterState.On)
            {
                SaveIf((UserSettingsData s) =>
                {
                    if (s.AntEverUsed)
                    {
                        return false;
                    }
                
                    return s.AntEverUsed = true;
                });
            }
        }

        /// <summary>
        /// Skips the fetch when one is already running, when the cache is still fresh, or when the
        /// retry throttle refuses. Only a non-null result resets the throttle, so repeated failures
        /// stay throttled.
        /// </summary>
        async Task IRefreshable.RefreshAsync()
        {
            if (requestInProgress)
            {
                return;
            }
        
            if (!cacheSyncUser.IsExpired())
            {
                return;
            }
            
            if (!userRefreshCheck.CheckRetry())
            {
                return;
            }
            
            if (await cacheSyncUser.GetFreshAsync() != null)
            {
                userRefreshCheck.Reset();
            }
        }

        /// <summary>
        /// Never throws: a null result and any unexpected exception both become GeneralError, while
        /// the operation's own exception keeps its status code and failure reason.
        /// </summary>
        public async Task<ExtendTrialApiGatewayOperationResult> ExtendTrial(string campaignId)
        {
            try
            {
                var operation = new ExtendTrialApiGatewayOperation(campaignId);
                var result = await operation.SendAsync(requestManager, QueueId.ServiceRequests).ConfigureAwait(false);
                return result ?? new ExtendTrialApiGatewayOperationResult(ExtendTrialFailureReason.GeneralError);
            }
            catch (ExtendTrialApiGatewayOperationException ex)
            {
                return new ExtendTrialApiGatewayOperationResult(ex.StatusCode, ex.FailureReason);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to complete Extend Trial API operation");
                return new ExtendTrialApiGatewayOperationResult(ExtendTrialFailureReason.GeneralError);
            }
        }

        void IHandle<ActivityImportRefreshedMessage>.Handle(ActivityImportRefreshedMessage message)
        {
            if (message?.Import?.State == ActivityImportState.Success)
            {
                // Moves the expiry to 30 seconds from now, so a RefreshAsync after that point
                // fetches the user again.
                cacheSyncUser.SetExpiration(DateTime.UtcNow.AddSeconds(30));
            }
        }

        void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            if (message?.State == ActivitySendState.Success)
            {
                // Same 30-second expiry as for imports, here applied after a successful activity
                // upload.
                cacheSyncUser.SetExpiration(DateTime.UtcNow.AddSeconds(30));
            }
        }
        
        public void Save(Action<UserSettingsData> changeAction)
        {
            SaveIf(s =>
            {
                changeAction.Invoke(s);
                return true;
            });
        }

        /// <summary>
        /// Follows the same pattern as the user SaveIf: it loads the stored settings, creating
        /// defaults if they are missing, applies the callback, and saves and publishes only when
        /// the callback returns true. Settings are never sent to the server.
        /// </summary>
        public void SaveIf(Func<UserSettingsData, bool> changeSettingsFunc)
        {
            var loadedSettings = LoadSettings(userId);
            if (loadedSettings == null || !changeSettingsFunc(loadedSettings))
            {
                return;
            }

            lock (settingsLock)
            {
                this.settings = loadedSettings;
                userDao.SaveSettings(this.settings);
            }
            
            messenger.PublishOnUIThread(new UserSettingsChangedMessage(loadedSettings));
        }
    }
}

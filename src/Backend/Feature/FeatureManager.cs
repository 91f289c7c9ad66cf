using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using PeldaRia.Logging;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Feature
{
    /// <summary>
    /// The feature flags that the server gives the current user (or, before login, any user).
    /// They are loaded again when the user changes and every ten minutes; a user's last loaded
    /// flags are kept in the storage and hold from the moment the user is set, so a remembered
    /// user starts with them. In a debug build the ini's FeatureFlags, when set, replace them.
    /// </summary>
    [UsedImplicitly]
    public class FeatureManager : IFeatureManager, IRefreshable, IDisposable
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(FeatureManager));

        private static TimeSpan RefreshTimeSpan =>
            AppConfig.AlwaysRefreshFromApi ? TimeSpan.FromMinutes(1) : TimeSpan.FromMinutes(10);

        private readonly HttpRequestManager requestManager;
        private readonly SchedulePolicyAsync scheduler;
        private readonly CancellationTokenSource disposed = new CancellationTokenSource();
        private SortedSet<FeatureFlag> flags = new SortedSet<FeatureFlag>();
        private int userId = -1;
        private int? flagsUserId;

        public FeatureManager(HttpRequestManager requestManager)
        {
            this.requestManager = requestManager ?? throw new ArgumentNullException(nameof(requestManager));
            scheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync((int)RefreshTimeSpan.TotalSeconds, LoadFlags);
        }

        public bool HasFlag(FeatureFlag flag)
        {
            return (AppConfig.FeatureFlags ?? flags).Contains(flag);
        }

        public bool Contains(FeatureFlag flag)
        {
            return HasFlag(flag);
        }

        /// <summary>
        /// -1 means no user; the flags are loaded again on the next refresh.
        /// </summary>
        public void SetUserId(int id)
        {
            userId = id;
            FeatureFlag[] stored = id < 0 ? null : IoC.Get<IStorageManager>().LoadJson<FeatureFlag[]>(StorageKey(id));
            if (stored != null)
            {
                flags = new SortedSet<FeatureFlag>(stored);
            }
            scheduler.ScheduleNextRun(0);
        }

        public Task RefreshAsync()
        {
            // A user set while the flags of another were loading gets its own on the next refresh.
            if (flagsUserId != userId)
            {
                scheduler.ScheduleNextRun(0);
            }
            return scheduler.RunIfScheduled(disposed.Token);
        }

        public void Dispose()
        {
            disposed.Cancel();
        }

        private static string StorageKey(int id)
        {
            return StorageManager.CreateUserKey(id, "featureFlags");
        }

        private async Task<ScheduledActionResult> LoadFlags(CancellationToken token)
        {
            var loadedUserId = userId;
            var loaded = await new FeatureApiGatewayOperation(loadedUserId, token)
                .SendAsync(requestManager, QueueId.ServiceRequests)
                .ConfigureAwait(false);
            flags = loaded ?? new SortedSet<FeatureFlag>();
            if (loaded != null && loadedUserId >= 0)
            {
                IoC.Get<IStorageManager>().SaveJson(StorageKey(loadedUserId), flags.ToArray());
            }
            log.Info($"Feature flags for user {loadedUserId}: {string.Join(", ", flags)}");
            flagsUserId = loadedUserId;
            return ScheduledActionResultFactory.Successful;
        }
    }
}

/*
 * Uploads locally saved activities to the server and tracks their asynchronous import on the
 * backend. Init scans stored activities: never-sent ones go into importQueue, still-importing ones
 * get an ApiAsyncStateCheck in importChecks, and already successful ones are deleted. Each
 * RefreshAsync call does one unit of work: it sends the queued activity the queue hands out, or
 * else polls the pending check with the fewest tries. A successful send saves the import id and
 * adds a check; a completed check either deletes the activity or saves its error. Progress is
 * published on the event aggregator as send and import messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Activity.AsyncState;
using Sydenor.Backend.Refreshing;
using PeldaRia.Configurations;
using PeldaRia.Logging;

namespace Sydenor.Backend.Activity
{
    public class ActivityManager : IActivityManager, IRefreshable
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Passed to the base ApiOperation as the timeout of each import request.
        /// </summary>
        private static readonly TimeSpan ActivityImportTimeout = TimeSpan.FromSeconds(120);

        private readonly ActivityDao dao;
        private readonly int userId;
        /// <summary>
        /// Local ids with an upload in flight, guarded by locking the set itself; ImportAsync uses
        /// it to refuse a second concurrent send of the same activity.
        /// </summary>
        private readonly HashSet<int> sendingActivities = new HashSet<int>();

        private readonly ActivityImportQueue importQueue = new ActivityImportQueue();
        /// <summary>
        /// Server-side import jobs still being polled, keyed by local id; RefreshAsync, ImportAsync
        /// and CheckImportAsync lock the dictionary itself before reading or changing it.
        /// </summary>
        private readonly Dictionary<int, ApiAsyncStateCheck> importChecks = new Dictionary<int, ApiAsyncStateCheck>();

        private readonly IEventAggregator messenger;
        private readonly IBuildConfig buildConfig;


        public ActivityManager(int userId, IBuildConfig config = null)
        {
            this.userId = userId;
            // The messenger and build config are resolved from the Caliburn.Micro IoC container; a
            // config passed in takes precedence over the container's.
            this.messenger = IoC.Get<IEventAggregator>();
            this.buildConfig = config ?? IoC.Get<IBuildConfig>();

            dao = new ActivityDao(userId);
        }

        /// <summary>
        /// Until this runs, activities saved in earlier sessions are neither queued for sending nor
        /// polled.
        /// </summary>
        public void Init()
        {
            InitImportChecks();
        }

        /// <summary>
        /// Activities are deleted once their import succeeds, so what LoadAll still returns has not
        /// finished importing.
        /// </summary>
        public IReadOnlyList<ActivityData> GetAllNotImported()
        {
            return dao.LoadAll();
        }

        public void Save(ActivityData activity)
        {
            activity.UserId = userId;
            dao.Save(activity);
        }

        public void StartImport(ActivityData activity)
        {
            // Removing the id from the queue first keeps RefreshAsync from sending it again later;
            // the send is started without being awaited.
            importQueue.Remove(activity.LocalId);
            ImportAsync(activity);
        }

        public bool IsSending(int localId)
        {
            lock (sendingActivities)
            {
                return sendingActivities.Contains(localId);
            }
        }

        public Task<ActivityApiData> GetActivityFromApi(int id, CancellationToken token)
        {
            return new ApiOperationGetActivity(id).SendAsync(token, false);
        }

        #region Callbacks

        async Task IRefreshable.RefreshAsync()
        {
            // A non-negative id means the queue handed out an activity to send; otherwise this
            // pass polls one import check, so a single refresh never does both.
            var importQueueId = importQueue.CheckAndDequeue();
            if (importQueueId >= 0)
            {
                await ImportAsync(importQueueId);
            }
            else
            {
                KeyValuePair<int, ApiAsyncStateCheck> check;
                lock (importChecks)
                {
                    if (importChecks.Count <= 0) return;
                    // The check with the fewest tries goes first, so new jobs are polled ahead of
                    // ones already retried. Only the pair is copied out, and the poll runs outside
                    // the lock.
                    check = importChecks.OrderBy(kv => kv.Value.NumTries).FirstOrDefault();
                }

                await CheckImportAsync(check.Key, check.Value);
            }
        }

        #endregion

        #region Import

        private async Task ImportAsync(int localId)
        {
            var activity = dao.Load(localId);
            if (activity == null)
            {
                log.Error($"ImportAsync: cannot load activity: {localId}");
                return;
            }

            await ImportAsync(activity);
        }

        private async Task ImportAsync(ActivityData activity)
        {
            // Stops a second send of the same activity while the first is still waiting on the
            // server.
            if (IsSending(activity.LocalId))
            {
                log.Warn($"Sending activity with local ID {activity.LocalId} is already in progress");
                return;
            }

            string asyncId = null;

            try
            {
                AddSendingActivity(activity.LocalId);
                messenger.PublishOnCurrentThread(
                    new ActivitySendRefreshedMessage(activity.LocalId, ActivitySendState.Sending));
                
                // The result is the server's async process id; ParseResult throws when none comes
                // back, so that case lands in the catch.
                asyncId = await new ApiOperationImportActivity(activity, ActivityImportTimeout, buildConfig.IsLorvavoApp).SendAsync(true)
                    .ConfigureAwait(false);
                
                RemoveSendingActivity(activity.LocalId);
            }
            catch (Exception e)
            {
                // The id leaves the sending set on both paths, so a failed upload can be attempted
                // again.
                RemoveSendingActivity(activity.LocalId);
                log.Error(e, $"Unable to complete ApiOperationImportActivity, " +
                             $"routeId: {activity.RouteId}, start time: {activity.StartTimeUtc}, " + e.Message);
            }

            // asyncId stays null after any exception, so every failure ends here: the activity is
            // put back in the queue and the queue is marked as failed.
            if (string.IsNullOrEmpty(asyncId))
            {
                messenger.PublishOnCurrentThread(
                    new ActivitySendRefreshedMessage(activity.LocalId, ActivitySendState.Error));
                importQueue.Enqueue(activity.LocalId);
                importQueue.SetFailed();
            }
            else
            {
                messenger.PublishOnCurrentThread(
                    new ActivitySendRefreshedMessage(activity.LocalId, ActivitySendState.Success));
                importQueue.ResetCheck();

                // The import id and Importing state are stored before the check is added, so
                // InitImportChecks after a restart resumes polling instead of resending.
                activity.Import = new ActivityImportData
                {
                    Id = asyncId,
                    State = ActivityImportState.Importing,
                };
                Save(activity);

                messenger.PublishOnCurrentThread(
                    new ActivityImportRefreshedMessage(activity.LocalId, 0, activity.Import));

                lock (importChecks)
                {
                    // The flag is true for a freshly started import and false for checks restored
                    // in InitImportChecks.
                    importChecks[activity.LocalId] = new ApiAsyncStateCheck(activity.Import.Id, true);
                }
            }
        }

        private async Task CheckImportAsync(int localId, ApiAsyncStateCheck check)
        {
            // CheckRetry decides whether this poll is due; if it is not, the check stays in the
            // dictionary for a later refresh.
            if (!check.CheckRetry())
            {
                return;
            }

            var op = new ApiOperationGetAsyncState(check.Id);
            var asyncState = await op.SendAsync(false).ConfigureAwait(false);
            // A null reply leaves the check in place, so a later refresh polls again.
            if (asyncState == null)
            {
                return;
            }

            // An empty id drops the check without touching the stored record, which keeps its
            // Importing state until the next Init restores the check.
            if (string.IsNullOrEmpty(asyncState.Id))
            {
                // No AsyncState found
                lock (importChecks)
                {
                    importChecks.Remove(localId);
                }
            }
            else if (asyncState.Completed)
            {
                lock (importChecks)
                {
                    importChecks.Remove(localId);
                }

                var asyncStateActivityId = asyncState.ActivityId;
                var import = new ActivityImportData
                {
                    Id = asyncState.Id,
                    State = ActivityImportState.Success,
                };
                // Once the job reports Completed, both Failed and Pending count as errors, and
                // StateDetail becomes the error text.
                if (asyncState.State == ApiAsyncState.Failed || asyncState.State == ApiAsyncState.Pending)
                {
                    import.State = ActivityImportState.Error;
                    import.Error = asyncState.StateDetail;
                    log.Error($"Activity imported failed: {localId}, {import.Id}: {import.Error}");
                }

                // The outcome is published before the record is reloaded, so listeners hear it
                // even when the local activity is gone.
                messenger.PublishOnCurrentThread(new ActivityImportRefreshedMessage(localId, asyncStateActivityId, import));

                var activity = dao.Load(localId);
                if (activity == null)
                {
                    log.Error($"CheckImportAsync: cannot load activity: {localId}, {import.State}");
                    return;
                }

                if (import.State == ActivityImportState.Success)
                {
                    // The server id is set only for the log line, because the record is deleted
                    // right after as the import is complete.
                    activity.Id = asyncState.ActivityId;
                    log.Info($"activity successfully imported localId: {activity.LocalId}, {activity.StartTimeUtc}, " +
                          $"activityId:{activity.Id}, activityImportId:{activity.Import.Id}");
                    dao.Delete(activity);
                }
                else
                {
                    // An errored record is kept with its Import set to Error; InitImportChecks
                    // neither queues nor polls it again.
                    activity.Import = import;
                    dao.Save(activity);
                }
            }
        }

        #endregion

        public void DeleteActivity(ActivityData activity)
        {
            importQueue.Remove(activity.LocalId);
            dao.Delete(activity);
        }

        /// <summary>
        /// Rebuilds queue and checks from storage; activities whose Import state is Error or any
        /// other unlisted state fall through the switch untouched.
        /// </summary>
        private void InitImportChecks()
        {
            var activities = dao.LoadAll();
            foreach (var activity in activities)
            {
                if (activity.Import == null)
                {
                    log.Info(
                        $"Init: enqueue activity for import: {activity.LocalId}, {activity.StartTimeUtc}");
                    importQueue.Enqueue(activity.LocalId);
                    continue;
                }

                switch (activity.Import.State)
                {
                    case ActivityImportState.Importing:
                        importChecks[activity.LocalId] =
                            new ApiAsyncStateCheck(activity.Import.Id, false);
                        break;
                    // A stored Success means an earlier run ended before deleting the record, so
                    // it is removed now.
                    case ActivityImportState.Success:
                        log.Error($"Init: activity successfully imported localId: {activity.LocalId}, " +
                                  $"{activity.StartTimeUtc}, activityId:{activity.Id}, activityImportId:{activity.Import.Id}");
                        dao.Delete(activity); // completed
                        break;
                }
            }
        }

        private void AddSendingActivity(int localId)
        {
            lock (sendingActivities)
            {
                sendingActivities.Add(localId);
            }
        }

        private void RemoveSendingActivity(int localId)
        {
            lock (sendingActivities)
            {
                sendingActivities.Remove(localId);
            }
        }

        public void RemoveAllActivities() => dao.RemoveAll();        
    }
}

/*
 * Uploads recorded activities to the server and tracks each upload through status messages.
 * UploadAsync marks the activity as sending, posts it with retries, deletes the local copy on
 * success and saves it on failure; a returned server ID then leads to CheckUploadAsync, which
 * polls until the server confirms the activity and publishes Success or Pending. At startup
 * MandatoryDataInit restarts the upload of every locally stored activity. The sendingActivities
 * set shared by these steps stops a second send of the same LocalId while one is running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Caliburn.Micro;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using fastJSON;
using System.Linq;
using System.Text;
using System.Net.Http;
using Sydenor.Backend.Training.TrainingData;
using Sydenor.Backend.Api;
using PeldaRia.Logging;
using AiUnity.NLog.Core;

namespace Sydenor.Backend.Activity.Upload
{
    public class ActivityManagerNew : EventAggregatorSubscriber, IUserMandatoryDataLoader, ICachedData
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Passed to the retry builders as retry count and delay in seconds: sending uses 3 and 5,
        /// checking uses 3 and 1.
        /// </summary>
        private const int UploadSendRetryMax = 3;
        private const int UploadCheckRetryMax = 3;

        private const int UploadSendIntervalSeconds = 5;
        private const int UploadCheckIntervalSeconds = 1;

        private readonly HttpRequestManager requestManager;
        private readonly ActivityDaoNew dao;

        /// <summary>
        /// Set once MandatoryDataInit has started the stored uploads, without waiting for them to
        /// finish.
        /// </summary>
        private bool mandatoryDataReady = false;

        public bool MandatoryDataReady { get { return this.mandatoryDataReady; } }
        
        /// <summary>
        /// Used as a concurrent set of LocalIds; the byte values carry no meaning.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, byte> sendingActivities = new System.Collections.Concurrent.ConcurrentDictionary<Guid, byte>();


        public ActivityManagerNew(ActivityDaoNew dao, HttpRequestManager requestManager) : base(null, true)
        {
            this.requestManager = requestManager;
            this.dao = dao;
        }

        /// <summary>
        /// Each upload is started without awaiting and with CancellationToken.None, so ct is not
        /// used and the method returns true right away.
        /// </summary>
        public Task<bool> MandatoryDataInit(CancellationToken ct)
        {
            foreach (var activity in GetLocalActivities())
            {
                UploadActivity(activity, CancellationToken.None);
            }

            mandatoryDataReady = true;
            return Task.FromResult(true);
        }
        
        /* Asynchronous send is applied */
        public void UploadActivity(ActivityDataNew activity, CancellationToken ct)
        {
            // The returned task is dropped, so callers get no completion or error from it.
            UploadActivityAsync(activity, ct);
        }

        public async Task UploadActivityAsync(ActivityDataNew activity, CancellationToken ct)
        {
            // The check starts only when a non-empty server ID came back, and it isn't awaited, so
            // this task ends before the check does.
            await UploadAsync(activity)
                .ContinueWith(x =>
                {
                    if (!string.IsNullOrEmpty(x.Result))
                    {
                        CheckUploadAsync(activity, x.Result, ct);
                    }
                });
        }

        /// <summary>
        /// True from SetActivityAsSending until UnsetActivityAsSending for that LocalId.
        /// </summary>
        public bool IsActivitySending(Guid localId)
        {
            byte value;
            return this.sendingActivities.TryGetValue(localId, out value);
        }

        public void Save(ActivityDataNew activity)
        {
            this.dao.Save(activity);
        }

        public void Delete(ActivityDataNew activity)
        {
            this.dao.Delete(activity);
        }

        /// <summary>
        /// Removes every stored activity from the local store.
        /// </summary>
        public void ClearCachedData()
        {
            dao.RemoveAll();
        }
        
        public IReadOnlyList<ActivityDataNew> GetLocalActivities()
        {
             return this.dao.LoadAll();
        }

        /* Activity upload & check */
        private async Task<string> UploadAsync(ActivityDataNew activity)
        {
            if (activity == null)
            {
                log.Error("Trying to upload activity or its upload data set to null.");
                return null;
            }

            // A second call for the same LocalId returns null while the first is in flight.
            if (IsActivitySending(activity.LocalId))
            {
                log.Warn($"Sending activity with local ID {activity.LocalId} is already in progress.");
                return null;
            }

            try
            {
                // Marked before the request so the guard above sees it; both the success and the
                // failure exits below clear the mark again.
                SetActivityAsSending(activity.LocalId);
                
                var policy = new RetryHttpRequestAsyncPolicy.Builder()
                    .WithLinearDelay(UploadSendRetryMax, UploadSendIntervalSeconds)
                    .Build();

                var activityId = await new ActivityUploadApiGatewayOperation(activity, retryPolicy: policy)
                    .SendAsync(requestManager, QueueId.Activities)
                    .ConfigureAwait(false);

                // Without an ID the upload can't be checked, so it takes the failure path below and
                // the activity stays stored.
                if (string.IsNullOrEmpty(activityId))
                {
                    throw new Sydenor.Backend.Api.ApiWrongResponseException("No activity ID returned by server");
                }

                // Success drops the local copy, so the activity is not uploaded again at next
                // start.
                UploadSendSucceeded(activity.LocalId, activityId);
                return activityId;
            }
            catch (Exception e)
            {
                // Failure publishes Error and saves the activity so MandatoryDataInit uploads it
                // again next time.
                UnsetActivityAsSending(activity.LocalId, false);

                // A wrong server response logs as an error, other failures as a warning.
                if (e is Sydenor.Backend.Api.ApiWrongResponseException wre)
                {
                    log.Error(e, $"Unable to complete ActivityUploadApiGatewayOperation, " +
                                                $"routeId: {activity.RouteId}, start time: {activity.StartTimeUtc}, " +
                                                $"{wre.Message}");
                }
                else
                {
                    log.Warn(e, $"Unable to complete ActivityUploadApiGatewayOperation, " +
                                               $"routeId: {activity.RouteId}, start time: {activity.StartTimeUtc}, " +
                                               $"{e.Message}");
                }

                this.Save(activity);
                return null;
            }
        }
         
        private void UploadSendSucceeded(Guid localId, string activityId)
        {
            log.Info($"Activity successfully sent to server -- LocalId: {localId}, ActivityId: {activityId}");
            
            UnsetActivityAsSending(localId);
            this.dao.Delete(localId);
        }

        /// <summary>
        /// Returns false without a request when the ID is empty or the activity is null.
        /// </summary>
        private async Task<bool> CheckUploadAsync(ActivityDataNew activity, string activityId, CancellationToken ct)
        {
            if (string.IsNullOrEmpty(activityId) || activity == null)
            {
                return false;
            }

            try
            {
                // NotFound counts as transient here, so a 404 is retried up to the check limit
                // instead of ending the check.
                var policy = new RetryHttpRequestAsyncPolicy.Builder()
                    .WithLinearDelay(UploadCheckRetryMax, UploadCheckIntervalSeconds)
                    .WithCustomTransientHttpStatus(System.Net.HttpStatusCode.NotFound)
                    .Build();

                await new ActivityUploadCheckApiGatewayOperation(activityId, ct, policy)                
                    .SendAsync(requestManager, QueueId.Activities)
                    .ConfigureAwait(false);

                log.Info($"Activity successfully uploaded -- LocalId: {activity.LocalId}, ActivityId: {activityId}");

                messenger.PublishOnCurrentThread(new ActivityProcessingMessage(activityId, activity.LocalId, ActivityImportState.Success));

                return true;
            }
            catch (Exception e)
            {
                // A failed check reports Pending, not an error; the local copy is already deleted,
                // so nothing retries it later.
                log.Warn(e, "The check of activity upload was not successful: " + e.Message);

                messenger.PublishOnCurrentThread(new ActivityProcessingMessage(activityId, activity.LocalId, ActivityImportState.Pending));
                return false;
            }
        }

        /* Posting notifications for UI */
        private void SetActivityAsSending(Guid localId)
        {
            // TryAdd leaves an existing entry as it is.
            sendingActivities.TryAdd(localId, 1);
            messenger.PublishOnCurrentThread(new ActivityUploadStatusMessage(localId, ActivitySendState.Sending));
        }

        /// <summary>
        /// Removes the mark and publishes Success or Error from the success flag, which is true
        /// unless given.
        /// </summary>
        private void UnsetActivityAsSending(Guid localId, bool success = true)
        {
            byte value;
            sendingActivities.TryRemove(localId, out value);
            messenger.PublishOnCurrentThread(new ActivityUploadStatusMessage(localId, success ? ActivitySendState.Success : ActivitySendState.Error));
        }
    }

    /// <summary>
    /// Posts one activity to /activities and returns the activityId from the JSON reply.
    /// </summary>
    public class ActivityUploadApiGatewayOperation : BaseAuthApiGatewayOperation<string>
    {
        private const string FeatureUriPath = "/activities";

        public ActivityUploadApiGatewayOperation(ActivityDataNew activity, CancellationToken cancellationToken = default(CancellationToken), IRetryHttpRequestAsyncPolicy retryPolicy = null)
            : base(HttpMethod.Post, FeatureUriPath, HttpCompletionOption.ResponseContentRead, retryPolicy, cancellationToken)
        {
            // Local-only attributes are removed from the data set before sending
            if (activity?.Timeseries != null)
            {
                // Keys are copied with ToList first so entries can be removed during the loop;
                // keys that aren't integers stay. This edits the caller's activity, so a copy
                // saved after a failed send lacks these series.
                activity.Timeseries.Keys.ToList()
                    .ForEach(k =>
                    {
                        if (int.TryParse(k, out var valueType) && ((SydenorAttribute)valueType).IsLocalOnly())
                        {
                            activity.Timeseries.Remove(k);
                        }
                    });
            }

            // Sends data in compressed format
            this.SetMultipartFormDataBody("file", JSON.ToJSON(activity), content => EncoderUtils.ToBase64GzipString(content, null));
        }

        protected override async Task<string> ParseResponseAsync(HttpResponseMessage response)
        {
            // Null content or a reply that isn't a JSON object yields null, which UploadAsync
            // treats as a failed send.
            if (response != null && response.Content != null)
            {
                var resultsDict = JSON.Parse(await response.Content.ReadAsStringAsync()) as IDictionary<string, object>;
                var resultsObj = resultsDict as IDictionary<string, object>;
                if (resultsObj != null)
                {
                    return JsonConvertor.GetString(resultsObj, "activityId");
                }
            }

            return null;
        }
    }
}

/*
 * Keeps one user's trial challenge. It fetches the task list, caches it through CacheSyncOne and
 * marks tasks completed from a locally stored set of ids. Init runs a refresh and then a resend of
 * unreported completions in the background. StartTrialChallengeTask records the session and
 * prepares the analytics event. FinishChallengeTaskActivity, called with the same session id,
 * sends that event and saves the task when the activity reached 100 percent. The DAO keeps the
 * completed ids plus a sent or unsent flag per id, so a report that failed is retried on the next
 * Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.TrialChallenge.Analytics;
using Sydenor.Backend.TrialChallenge.Api;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;

namespace Sydenor.Backend.TrialChallenge
{
	public class TrialChallengeManager : EventAggregatorSubscriber, ITrialChallengeManager
	{
		/// <summary>
		/// The refresh interval is one minute when AppConfig.AlwaysSchedule is set and one day
		/// otherwise.
		/// </summary>
		private static readonly TimeSpan TrialChallengeRefreshSpan = AppConfig.AlwaysSchedule ? TimeSpan.FromMinutes (1) : TimeSpan.FromDays (1);
		private static readonly NLogger Log = SydenorLogger.GetLogger ();

		/// <summary>
		/// A tolerance of zero means only exactly 100 percent counts: 99.9 gives a difference of
		/// 0.1, which is above 0, so the task is not saved.
		/// </summary>
		private const double CompleteTolerance = 0;

		private readonly HttpRequestManager httpRequestManager;
		private readonly TrialChallengeFinishEventAnalytics trialChallengeFinishEventAnalytics;
		private readonly AppSettingsManager appSettingsManager;
		private readonly TrialChallengeDao dao;

		/// <summary>
		/// Holds the last non-null response, or null until a refresh succeeds.
		/// GetTrialChallengeInternal hands it to the cache.
		/// </summary>
		private TrialChallengeData trialChallenge;
		
		/// <summary>
		/// Completed task ids loaded lazily from the DAO. Null means not loaded yet, and after
		/// loading this same set is shared with callers.
		/// </summary>
		private HashSet<string> completedTrialTasks;

		/// <summary>
		/// Set by StartTrialChallengeTask and cleared by every FinishChallengeTaskActivity call.
		/// </summary>
		private Guid? startedTaskSessionId;
		private TrialChallengeTaskData startedData;
		
		private CacheSyncOne<TrialChallengeData> TrialChallengeCacheSync { get; }
		
		/// <summary>
		/// False when no challenge or task list is loaded, and true for an empty task list, because
		/// All returns true on an empty sequence.
		/// </summary>
		public bool AllCompleted => trialChallenge?.Tasks?.All (t => t.IsCompleted) ?? false;

		public TrialChallengeManager (
			int userId,
			HttpRequestManager httpRequestManager,
			IAnalyticEventManager analyticEventManager,
			AppSettingsManager appSettingsManager,
			TrialChallengeDao dao = null)
			: base (null, true)
		{
			// Missing dependencies come from IoC. The user id is only used to build the default
			// DAO.
			this.httpRequestManager = httpRequestManager ?? IoC.Get<HttpRequestManager> ();
			this.appSettingsManager = appSettingsManager ?? IoC.Get<AppSettingsManager> ();

			TrialChallengeCacheSync = new CacheSyncOne<TrialChallengeData> (
				GetTrialChallengeInternal,
				RefreshTrialChallengeAsync,
				TrialChallengeRefreshSpan);
			trialChallengeFinishEventAnalytics = new TrialChallengeFinishEventAnalytics (
				analyticEventManager ?? IoC.Get<IAnalyticEventManager> ());

			this.dao = dao ?? new TrialChallengeDao (userId);

			startedTaskSessionId = null;
			startedData = null;
		}

		public void Init ()
		{
	        // Fire-and-forget. InitInternalAsync catches its own exceptions, so nothing is lost
	        // unobserved.
	        _ = InitInternalAsync ();
		}

		public TrialChallengeData GetTrialChallenge ()
		{
			return TrialChallengeCacheSync.Get ();
		}

		public async Task SaveCompletedTaskAsync (TrialChallengeTaskData task)
		{
			// Starting the send first lets it run alongside the local save. SendCompletedTaskAsync
			// marks the id unsent in the DAO before its first await.
			var sendTask = SendCompletedTaskAsync (task.Id);
			
			var completedTasks = LoadCompletedTasks ();
			completedTasks.Add (task.Id);
			dao.Save (completedTasks);
			completedTrialTasks = completedTasks;

			// With no challenge loaded, the method returns without awaiting the send. The send
			// keeps running and logs its own failures.
			if (trialChallenge == null)
				return;

			var trialChallengeTask = trialChallenge.Tasks.FirstOrDefault (t => t.Id.Equals (task.Id));
			if (trialChallengeTask != null)
				trialChallengeTask.IsCompleted = true;

			await sendTask;
		}

		/// <summary>
		/// Returns the cached set itself, so ids added later are visible through it.
		/// </summary>
		public IReadOnlyCollection<string> GetCompletedTasks () => LoadCompletedTasks ();

		public bool IsTaskCompleted (TrialChallengeTaskData task)
		{
			if (task == null)
				return false;

			// LoadCompletedTasks fills completedTrialTasks as a side effect, and its return value
			// is not needed here.
			if (completedTrialTasks == null) {
				LoadCompletedTasks ();
			}

			return completedTrialTasks?.Contains (task.Id) ?? false;
		}
		
		public void StartTrialChallengeTask (TrialChallengeTaskData taskData, Guid sessionId)
		{
			// Task id, type, order and session id are stored now. FinishChallengeTaskActivity
			// later replaces the activity id with the analytics activity id.
			trialChallengeFinishEventAnalytics
				.WithData(taskData)
				.WithActivityId (sessionId);
			startedTaskSessionId = sessionId;
			startedData = taskData;
		}
		
		public async Task FinishChallengeTaskActivity (IAnalyticTraining training, Guid sessionId)
		{
			try {
				// A lifted Guid? comparison: with no started session, or a different id, nothing
				// is sent or saved.
				if (startedTaskSessionId == sessionId) {
					var analyticsData = training.GetAnalyticsData ();
					trialChallengeFinishEventAnalytics
						.WithActivityId (analyticsData.AnalyticActivityId);
					// The analytics send overlaps the completion save and is awaited after it.
					var analyticTask = trialChallengeFinishEventAnalytics.SendAsync ();
					// For example, 100 percent gives a difference of 0 and is saved, while 120
					// gives 20 and is not.
					var completeDif = Math.Abs (analyticsData.GetCompletePercent () - 100);
					if (completeDif <= CompleteTolerance) {
						Log.Info ($"Saving completed trial task (ID: {startedData.Id}) with completion " +
						          $"difference of {completeDif}.");
						await SaveCompletedTaskAsync (startedData);
					} else {
						Log.Warn ($"Trial task task (ID: {startedData.Id}) not completed because of completion " +
						          $"difference of {completeDif}.");
					}

					await analyticTask;
				}
			} catch (Exception e) {
				Log.Error (e, $"Cannot finish challenge task activity, cause: {e.Message}");
			}

			// The started state is cleared in every case, including a session mismatch and a
			// caught exception.
			startedData = null;
			startedTaskSessionId = null;
		}
		
		public string GetChallengeDetailUrl (TrialChallengeTaskData trialChallengeTask)
		{
			// A null task or an empty detail URL gives null.
			if (trialChallengeTask == null || string.IsNullOrEmpty (trialChallengeTask.DetailUrl))
				return null;

			// With no settings or no language set, the URL is returned unchanged.
			var lang = appSettingsManager.Load ()?.Lang;
			if (string.IsNullOrEmpty (lang))
				return trialChallengeTask.DetailUrl;

			var uriBuilder = new UriBuilder (trialChallengeTask.DetailUrl);
			// The language is prefixed to the path, so a path of "/tasks/1" with "de" is set to
			// "de/tasks/1".
			uriBuilder.Path = $"{lang}{uriBuilder.Path}";

			return uriBuilder.Uri.ToString ();
		}

		#region private parts

		/// <summary>
		/// Fetches the challenge, orders its tasks and marks the completed ones before caching the
		/// result. A fetch that fails, or a response with a null task list, throws inside the try,
		/// so it logs a warning, returns null and publishes nothing.
		/// </summary>
		internal async Task<TrialChallengeData> RefreshTrialChallengeAsync ()
		{
			try {
				var api = new TrialChallengeApiGatewayOperation ();
				var response = await api.SendAsync (httpRequestManager, QueueId.ServiceRequests);
				if (response != null) {
					// Sorting by Order here means the cached list and any subscriber see tasks in
					// ordering-key sequence.
					response.Tasks = response.Tasks.OrderBy (task => task.Order).ToList ();
					foreach (var t in response.Tasks) {
						// IsTaskCompleted loads the stored id set on first use.
						if (t != null && IsTaskCompleted (t))
							t.IsCompleted = true;
					}
					trialChallenge = response;
				}

				// The refresh message is also published when the response is null, carrying null.
				messenger.PublishOnCurrentThread (new TrialChallengeDataRefreshedMessage (response));
                return response;

			} catch (Exception e) {
				Log.Warn (e, "The trial challenge obtaining process has failed! E: " + e.Message);
                return null;
			}
		}
		
		internal async Task CheckUnSentCompletedTasksAsync ()
		{
			// The DAO maps task ids to a flag that is true once the completion was reported.
			var trialTaskIdAndSentStates = dao.LoadTaskSendingInfo ();
			if (trialTaskIdAndSentStates.Count == 0 || trialTaskIdAndSentStates.All (i => i.Value))
				return;

			var completedTasks = LoadCompletedTasks ();
			// Only ids that are also in the completed set and not yet reported are resent.
			var tasksUnSent = trialTaskIdAndSentStates
				.Where (i => completedTasks.Contains (i.Key) && !i.Value)
				.Select (i => i.Key)
				.ToList ();

			// Resends run one after another. Each one marks its id unsent again and then sent on
			// success.
			foreach (var t in tasksUnSent) {
				await SendCompletedTaskAsync (t);
			}
		}
		
		private async Task InitInternalAsync ()
		{
			// The refresh comes first and swallows its own errors, so this catch covers the resend
			// and DAO failures.
			try {
				await RefreshTrialChallengeAsync ();
				await CheckUnSentCompletedTasksAsync ();
			} catch (Exception e) {
				Log.Warn (e, $"TPCH init error: {e}");
			}
		}
		
		private TrialChallengeData GetTrialChallengeInternal ()
		{
            return trialChallenge;
		}

		private HashSet<string> LoadCompletedTasks ()
		{
			if (completedTrialTasks == null) {
				// A null result from the DAO becomes an empty set, so callers never get null.
				completedTrialTasks = dao.LoadCompletedTasks () ?? new HashSet<string> ();
			}

			return completedTrialTasks;
		}

		/// <summary>
		/// Reports one completion. The id is recorded as unsent before the request and as sent
		/// after it completes. The returned bool is not checked, so any send that completes without
		/// throwing counts as sent. Exceptions are logged and swallowed, which leaves the id unsent
		/// for CheckUnSentCompletedTasksAsync.
		/// </summary>
		private async Task SendCompletedTaskAsync (string id)
		{
			dao.SaveUnsentTask (id);
			try {
				var op = new SaveTrialChallengeTaskCompletedApiOperation (id);
				await op.SendAsync (httpRequestManager, QueueId.ServiceRequests);
				dao.SaveSentTask (id);
				if (Log.IsInfoEnabled) {
					Log.Info ($"Trial personal challenge (TPCH) notification with id: {id} was sent");
				}
			} catch (Exception e) {
				Log.Warn (e, $"Trial personal challenge (TPCH) notification with id: {id} was not sent, cause: {e.Message}");
			}
		}

        #endregion
	}
}

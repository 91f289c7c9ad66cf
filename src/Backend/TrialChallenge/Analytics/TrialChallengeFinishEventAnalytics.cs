/*
 * Fluent builder for the "tpch_activity_finished_event" analytics event. It holds one data
 * collector created at construction, and each With method writes one parameter into it and returns
 * this so calls chain. Values persist on the collector between calls. A caller can therefore set
 * task data early and overwrite the activity id later before SendAsync. SendAsync sends only when
 * the challenge task id has a value, and otherwise logs a warning without sending.
 */
using System;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.TrialChallenge.Model;
using PeldaRia.Logging;

namespace Sydenor.Backend.TrialChallenge.Analytics
{
	public class TrialChallengeFinishEventAnalytics
	{
		private static readonly NLogger Log = SydenorLogger.GetLogger ();

		public const string EventName = "tpch_activity_finished_event";
		public const string OrderParamName = "order";
		public const string TypeParamName = "type";
		public const string ChallengeTaskIdParamName = "challenge_task_id";
		public const string ActivityIdParamName = "activity_id";

		private readonly IAnalyticEventDataCollector dataCollector;
		
		public TrialChallengeFinishEventAnalytics (IAnalyticEventManager analyticEventManager)
		{
			// Throws ArgumentNullException both when the manager is null and when it returns no
			// collector.
			dataCollector = analyticEventManager?.CreateEventDataCollector (EventName)
			                ?? throw new ArgumentNullException (nameof (analyticEventManager));
			// Asks the collector to clear its values after sending, so one instance can be reused
			// for the next activity.
			dataCollector.WithClearAfterSent (true);
		}

		public TrialChallengeFinishEventAnalytics WithOrder(int order)
		{
			dataCollector.WithParameterValue(OrderParamName, order);
			return this;
		}
		
		public TrialChallengeFinishEventAnalytics WithChallengeTaskId(string challengeTaskId)
		{
			dataCollector.WithParameterValue(ChallengeTaskIdParamName, challengeTaskId);
			return this;
		}
		
		public TrialChallengeFinishEventAnalytics WithActivityId(Guid activityId)
		{
			dataCollector.WithParameterValue(ActivityIdParamName, activityId.ToString());
			return this;
		}

		public TrialChallengeFinishEventAnalytics WithData(TrialChallengeTaskData data)
		{
			// Sets the task id, type and order in one call. A null data argument throws
			// NullReferenceException.
			WithChallengeTaskId(data.Id).WithType(data.TaskType).WithOrder(data.Order);
			return this;
		}
		
		public TrialChallengeFinishEventAnalytics WithType(TrialChallengeTaskType type)
		{
			dataCollector.WithParameterValue(TypeParamName, type.ToAnalyticValue());
			return this;
		}
		
		public async Task SendAsync()
		{
			// Without a challenge task id the event is dropped, even when order, type or activity
			// id are set.
			if (dataCollector.HasCustomParams && dataCollector.ContainsAndHasValue (ChallengeTaskIdParamName)) {
				await dataCollector.SendAsync();
			} else {
				Log.Warn ($"Event {EventName} can not be send, cause: does not have require params");
			}
		}
	}
}

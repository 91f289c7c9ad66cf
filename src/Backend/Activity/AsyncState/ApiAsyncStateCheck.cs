/*
 * Queries the server for the state of an asynchronous process by its id and turns the JSON answer
 * into ApiAsyncStateData. ApiAsyncStateCheck carries the process id through the retry logic of its
 * base, and ApiOperationGetAsyncState sends that id as the processid parameter and checks that the
 * answer matches it.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Http;
using PeldaRia.Logging;
using AiUnity.NLog.Core;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Activity.AsyncState
{
	public class ApiAsyncStateCheck : ExpRetryCheck
	{
		public ApiAsyncStateCheck(string id, bool failed = false) : base(1, 8, failed)
		{
			this.Id = id;
		}

		public readonly string Id;
	}

	public class ApiAsyncStateData
	{
		public string Id;
		public ApiAsyncState State;
		public string StateDetail;
		public int ActivityId;
		public bool Completed;
	}

	public class ApiOperationGetAsyncState : ApiOperation<ApiAsyncStateData>
	{
		private static NLogger log = SydenorLogger.GetLogger();

		private string id;

		public ApiOperationGetAsyncState(string id)
			: base(null, null)
		{
			if (string.IsNullOrWhiteSpace(id))
				throw new ArgumentNullException("id");

			this.id = id;                        
		}

		protected override string Uri { get { return "/async/state"; } }

		protected override void SetUpParameters(IDictionary<string, string> p)
		{
			p["processid"] = this.id;
		}

		protected override ApiAsyncStateData ParseResultObject(IDictionary<string, object> json)
		{
			ApiAsyncStateData d = new ApiAsyncStateData();
			d.Id = JsonConvertor.GetString(json, "id");
			// An answer without an id returns data whose Id is empty, which marks that there was
			// no result.
			if (string.IsNullOrEmpty(d.Id))
			{
				log.Error("API operation /async/state returned no result for " + this.id);
				return d;
			}
			else if (d.Id != this.id)
			{
				log.Error("API operation /async/state returned wrong id: " + d.Id + " for id: " + this.id);
				// A mismatched answer is reported like a missing one, with Id cleared.
				d.Id = null;
				return d;
			}
			string s = JsonConvertor.GetString(json, "state");
			try
			{
				d.State = (ApiAsyncState)Enum.Parse(typeof(ApiAsyncState), s, true);
			}
			catch (SystemException e)
			{
				// An unreadable state is only logged, and State keeps its default value.
				log.Error(e, "Parsing ApiAsyncState: " + s);
			}
			d.StateDetail = JsonConvertor.GetString(json, "stateDetail");
			d.Completed = JsonConvertor.GetBool(json, "completed");
			if (d.Completed)
			{
				// The result object is read only once the process has completed, so ActivityId
				// stays 0 before then.
				var results = json["result"] as IDictionary<string, object>;
				d.ActivityId = JsonConvertor.GetInt(results, "workoutid");
			}
			return d;
		}
	}
}

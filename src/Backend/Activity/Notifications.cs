/*
 * Immutable messages reporting an activity's progress, one for server-side processing and one for
 * upload state, each keyed by the activity's local id.
 */
using System;

namespace Sydenor.Backend.Activity
{
	public class ActivityProcessingMessage
	{
		/// <summary>
		/// Server-side identifier as text, carried alongside the local Guid.
		/// </summary>
		public string ActivityId { get; }
		public Guid ActivityLocalId { get; }
		public ActivityImportState State { get; }

		public ActivityProcessingMessage(string activityId, Guid localId, ActivityImportState state)
		{
			ActivityId = activityId;
			ActivityLocalId = localId;
			State = state;
		}
	}

	public class ActivityUploadStatusMessage
	{
		public Guid ActivityLocalId { get; }
		public ActivitySendState State { get; }

		public ActivityUploadStatusMessage(Guid localId, ActivitySendState state)
		{
			ActivityLocalId = localId;
			State = state;
		}
	}
}

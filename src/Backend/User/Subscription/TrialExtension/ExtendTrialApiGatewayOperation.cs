/*
 * Calls a campaign's voucher-apply endpoint with a POST. A 422 response body is turned into
 * ExtendTrialApiGatewayOperationException, whose failure reason is parsed from the body's code
 * field, and other statuses go to the base validation. A response that passes validation becomes a
 * result that records only the status code, where Success means 204.
 */
using System;
using PeldaRia.Logging;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http.RequestManager;
using fastJSON;

namespace Sydenor.Backend.User.Subscription.TrialExtension
{
    /// <summary>
	/// Endpoint for extending trial using a voucher-code.
	/// </summary>
	public class ExtendTrialApiGatewayOperation : BaseAuthApiGatewayOperation<ExtendTrialApiGatewayOperationResult>
	{
		/// <summary>
		/// The campaign id is concatenated into the path, so id 42 gives
		/// /subscription/campaigns/42/voucher-apply; no cancellation token is used.
		/// </summary>
		public ExtendTrialApiGatewayOperation(string campaignId) : base(HttpMethod.Post, "/subscription/campaigns/" + campaignId + "/voucher-apply", System.Threading.CancellationToken.None)
		{
		}

		protected override async Task ValidateResponse(HttpResponseMessage response)
		{
			// Only a 422 with content is handled here; every other status, and a 422 without
			// content, falls through to the base check.
			if (response?.StatusCode == HttpStatusCode.UnprocessableEntity && response.Content != null)
			{
				try
				{
					var responseJson = await response.Content.ReadAsStringAsync();
					throw new ExtendTrialApiGatewayOperationException(response.StatusCode, responseJson);
				}
				catch (Exception e) when (!(e is ExtendTrialApiGatewayOperationException))
				{
					throw new ApiWrongResponseException($"HTTP Status code {response.StatusCode} - unable to read or parse content string", e);
				}
			}

			await base.ValidateResponse(response);
		}

		protected override Task<ExtendTrialApiGatewayOperationResult> ParseResponseAsync(HttpResponseMessage response)
		{
			return Task.FromResult(new ExtendTrialApiGatewayOperationResult(response.StatusCode));
		}
	}

	public class ExtendTrialApiGatewayOperationException : ApiWrongResponseException
	{
		private class ExtendTrialApiApiErrorResponse
		{
			[System.Runtime.Serialization.DataMember(Name = "code")]
			public string Code { get; set; }

			[System.Runtime.Serialization.DataMember(Name = "message")]
			public string Message { get; set; }
		}

		public HttpStatusCode StatusCode { get; }

		public ExtendTrialFailureReason FailureReason { get; }

		private static readonly NLogger Log = SydenorLogger.GetLogger();

		/// <summary>
		/// The raw body also becomes the exception message, and the reason stays GeneralError when
		/// the body is empty. For example, a body with code campaign_has_expired gives
		/// CampaignHasExpired.
		/// </summary>
		public ExtendTrialApiGatewayOperationException(HttpStatusCode code, string message) : base(message)
		{
			StatusCode = code;
			FailureReason = ExtendTrialFailureReason.GeneralError;

			if(string.IsNullOrEmpty(message)) { return; }

			var apiResponse = JSON.ToObject<ExtendTrialApiApiErrorResponse>(message);
			FailureReason = ExtendTrialFailureReasonExtension.ParseString(apiResponse.Code);
		}
	}

	public class ExtendTrialApiGatewayOperationResult
	{
		public ExtendTrialApiGatewayOperationResult(HttpStatusCode statusCode)
		{
			StatusCode = statusCode;
		}

		public ExtendTrialApiGatewayOperationResult(ExtendTrialFailureReason failureReason)
		{
			FailureReason = failureReason;
		}
		
		public ExtendTrialApiGatewayOperationResult(HttpStatusCode statusCode, ExtendTrialFailureReason failureReason)
		{
			StatusCode = statusCode;
			FailureReason = failureReason;
		}

		public HttpStatusCode? StatusCode { get; }

		public ExtendTrialFailureReason? FailureReason { get; }

		/// <summary>
		/// Only 204 No Content counts as success; results built from a failure reason alone have no
		/// status and report false.
		/// </summary>
		public bool Success => StatusCode == HttpStatusCode.NoContent;
	}

	public static class ExtendTrialFailureReasonExtension
	{
		/// <summary>
		/// Matches the API's error codes exactly and case-sensitively; unknown or null codes become
		/// GeneralError.
		/// </summary>
		public static ExtendTrialFailureReason ParseString(string value)
		{
			return value switch
			{
				"user_not_in_campaign" => ExtendTrialFailureReason.UserNotInCampaign,
				"campaign_has_expired" => ExtendTrialFailureReason.CampaignHasExpired,
				"another_voucher_already_in_use" => ExtendTrialFailureReason.AnotherVoucherAlreadyInUse,
				"subscription_not_in_trial" => ExtendTrialFailureReason.SubscriptionNotInTrial,
				_ => ExtendTrialFailureReason.GeneralError
			};
		}
	}
}

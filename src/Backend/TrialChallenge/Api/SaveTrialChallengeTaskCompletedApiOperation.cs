/*
 * Reports one challenge task as completed with a POST to
 * "/personal-challenges/tasks/{taskId}/complete". A retry policy with exponential delay is built
 * for each instance. The result is true only for HTTP 200, and any other status or a null response
 * gives false.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.TrialChallenge.Api
{
	public class SaveTrialChallengeTaskCompletedApiOperation : BaseAuthApiGatewayOperation<bool>
	{
		/// <summary>
		/// The task id is inserted by string.Format as given, without escaping.
		/// </summary>
		private const string Endpoint = "/personal-challenges/tasks/{0}/complete";

		public SaveTrialChallengeTaskCompletedApiOperation (string taskId,
		                                                    CancellationToken cancellationToken = default (CancellationToken))
			: base (
				HttpMethod.Post,
				string.Format (Endpoint, taskId),
				HttpCompletionOption.ResponseContentRead,
				new RetryHttpRequestAsyncPolicy.Builder ().WithExponentialDelay (3, 2).Build (), cancellationToken)
		{
		}

		protected override Task<bool> ParseResponseAsync (HttpResponseMessage response)
		{
			return Task.FromResult (response?.StatusCode == System.Net.HttpStatusCode.OK);
		}
	}
}

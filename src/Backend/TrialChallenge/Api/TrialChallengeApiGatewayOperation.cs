/*
 * Fetches the trial challenge with a GET to "personal-challenges/tasks" under a constant-delay
 * retry policy. It has no parse override, so the base operation produces the TrialChallengeData.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.Backend.TrialChallenge.Api
{
	public class TrialChallengeApiGatewayOperation : BaseAuthApiGatewayOperation<TrialChallengeData>
	{
		private const string Endpoint = "personal-challenges/tasks";

		public TrialChallengeApiGatewayOperation (CancellationToken cancellationToken = default)
			: base (
				HttpMethod.Get, Endpoint,
				HttpCompletionOption.ResponseContentRead,
				new RetryHttpRequestAsyncPolicy.Builder ().WithConstDelay (2, 2).Build (), 
				cancellationToken)
		{
		}
	}
}

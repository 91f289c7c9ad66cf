/*
 * Sends a segmentation answers form to the user segmentation endpoint as an authenticated POST and
 * turns the response into a success flag. The constructor serializes the form's GetData object to
 * JSON right away. The body is therefore fixed when the operation is created, and answers set on
 * the form afterwards are not sent.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using fastJSON;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Onboarding.Model;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Onboarding.ApiOperation
{
    public class SaveSegmentationAnswersFormApiGatewayOperation : BaseAuthApiGatewayOperation<bool>
    {
        private const string Endpoint = "/user/segmentation";

        public SaveSegmentationAnswersFormApiGatewayOperation(ISegmentationAnswersForm answers, CancellationToken cancellationToken = default)
            : base(HttpMethod.Post, Endpoint, cancellationToken)
        {
            if (answers == null)
                throw new ArgumentNullException(nameof(answers));

            // SerializeNullValues is switched on so an unanswered question is sent as an explicit
            // null instead of being left out of the JSON.
            SetJsonBody(JSON.ToJSON(answers.GetData(), FastJsonUtils.MakeCopy(JSON.Parameters, (JSONParameters jsonParameters) => jsonParameters.SerializeNullValues = true)));
            AcceptJsonAsResponse = true;
        }

        protected override Task<bool> ParseResponseAsync(HttpResponseMessage response)
        {
            // The result is true only for a non-null response with a success status. The body is
            // never read, so a 200 counts as saved whatever it contains.
            if (response == null || !response.IsSuccessStatusCode)
                return Task.FromResult(false);
            return Task.FromResult(true);
        }
    }
}

/*
 * Builds a POST request to the features endpoint and turns the reply into a sorted set of feature
 * flags. The constructor sets a 10-second timeout, asks for a JSON response and sets the JSON
 * body. When the base operation later receives the response, it calls ParseResponseAsync, which
 * reads the body as a list of strings and hands that list to FeatureDataFactory.ParseFeatures to
 * build the result.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using fastJSON;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Feature
{
    /// <summary>
    /// Feature flags API gateway operation
    /// </summary>
    public class FeatureApiGatewayOperation : BaseApiGatewayOperation<SortedSet<FeatureFlag>>
    {
        private const string FeatureUriPath = "/features";
     
        public FeatureApiGatewayOperation(int userId, CancellationToken cancellationToken = default) : base(HttpMethod.Post, FeatureUriPath,
                                                                                                             HttpCompletionOption.ResponseContentRead, null, cancellationToken)
        {
            // 10 sec timeout for this "light" features API request.
            Timeout = TimeSpan.FromSeconds(10);
            
            AcceptJsonAsResponse = true;
            
            // A userId of -1 stands for "no user": the body is then an empty JSON object with no
            // userId key.
            if (userId == -1)
                // if we dont have user id send empty request
                SetJsonBody("{}");
            else
                SetJsonBody(new FeatureApiGatewayOperationBody{UserId = userId});
        }

        protected override async Task<SortedSet<FeatureFlag>> ParseResponseAsync(HttpResponseMessage response)
        {
            var responseJsonStr = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The response must be a JSON array of strings.
            var data            = JSON.ToObject<System.Collections.Generic.List<string>>(responseJsonStr);
            var result          = FeatureDataFactory.ParseFeatures(data);

            return result;
        }
        
        private class FeatureApiGatewayOperationBody
        {
            /// <summary>
            /// Serialized under the JSON key "userId".
            /// </summary>
            [DataMember(Name = "userId")]
            public int UserId;
        }
    }
}

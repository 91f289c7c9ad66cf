/*
 * Sends a GET to the API gateway path /geoips, reads the full response content, and deserializes
 * it into GeoIpData. The caller's token can cancel the request.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Common.Misc.GeoIp
{
    public class GeoIpApiGatewayOperation : BaseApiGatewayOperation<GeoIpData>
    {
        private const string GeoIpUriPath = "/geoips";
        
        public GeoIpApiGatewayOperation(CancellationToken cancellationToken) 
            : base(HttpMethod.Get, GeoIpUriPath, HttpCompletionOption.ResponseContentRead, default, cancellationToken)
        {
            
        }
    }
}

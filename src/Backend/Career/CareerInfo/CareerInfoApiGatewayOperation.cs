/*
 * Describes an authenticated GET of /career/info through BaseAuthApiGatewayOperation, with the
 * answer read as CareerInfoData; the optional token can cancel the call.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Career.CareerInfo
{
    /// <summary>
    /// Loads the signed-in user's career info.
    /// </summary>
    public class CareerInfoApiGatewayOperation : BaseAuthApiGatewayOperation<CareerInfoData>
    {
        private const string Path = "/career/info";

        public CareerInfoApiGatewayOperation(CancellationToken cancellationToken = default)
            : base(HttpMethod.Get, Path, cancellationToken)
        {
        }
    }
}

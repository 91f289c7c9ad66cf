using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Career.Histogram
{
    /// <summary>
    /// Loads the distribution of all riders over the career levels.
    /// </summary>
    public class CareerHistogramApiGatewayOperation : BaseAuthApiGatewayOperation<CareerHistogramData>
    {
        private const string Path = "/career/histogram";

        public CareerHistogramApiGatewayOperation(CancellationToken cancellationToken = default)
            : base(HttpMethod.Get, Path, cancellationToken)
        {
        }
    }
}

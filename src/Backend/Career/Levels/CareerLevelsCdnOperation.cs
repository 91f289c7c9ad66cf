using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Career.Levels
{
    /// <summary>
    /// Downloads the level tree, the main levels with their sublevels, from the CDN.
    /// </summary>
    public class CareerLevelsCdnOperation : BaseCdnOperation<List<CareerMainLevelData>>
    {
        private const string RelativePath = "career/levels.json";

        public CareerLevelsCdnOperation(CancellationToken cancellationToken = default)
            : base(AppConfig.ResolveCdnUri(RelativePath), HttpCompletionOption.ResponseContentRead, default, cancellationToken)
        {
        }
    }
}

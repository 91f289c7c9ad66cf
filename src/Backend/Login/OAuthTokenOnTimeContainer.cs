using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Login
{
    /// <summary>
    /// Binds one cancellation token to every access-token call made through it.
    /// </summary>
    public class OAuthTokenOnTimeContainer : IOAuthTokenContainer
    {
        private readonly IOAuthTokenProvider oAuthTokenProvider;
        private readonly CancellationToken cancellationToken;

        public OAuthTokenOnTimeContainer(IOAuthTokenProvider oAuthTokenProvider, CancellationToken cancellationToken)
        {
            this.oAuthTokenProvider = oAuthTokenProvider;
            this.cancellationToken = cancellationToken;
        }

        public async Task<string> GetAccessTokenAsync()
        {
            return await oAuthTokenProvider.GetAccessTokenAsync(cancellationToken);
        }

        public void InvalidateGrantToken()
        {
            oAuthTokenProvider.InvalidateGrantToken(cancellationToken);
        }
    }
}

using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Refreshing;

namespace Sydenor.Backend.Login
{
    /// <summary>
    /// Owner side of the user's OAuth token: set at sign-in, cleared at logout, refreshed on the
    /// refresh loop.
    /// </summary>
    public interface IOAuthTokenService : IRefreshable
    {
        Task<string> GetAccessTokenAsync(CancellationToken ct, bool force = false);

        void Init(OAuth2Token newToken, IUserRefreshService refreshService);

        void SetUserId(int userId);

        void Logout();
    }
}

/*
 * Exchanges a refresh token string for a new OAuth2Token asynchronously; the cancellation token is
 * optional and defaults to none.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Login
{
    public interface IUserRefreshService
    {
        Task<OAuth2Token> Refresh(string refreshToken, CancellationToken ct = default);
    }
}

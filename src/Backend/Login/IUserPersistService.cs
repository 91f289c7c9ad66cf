using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Login
{
    /// <summary>
    /// Keeps a signed-in user across app starts: a persist token is stored for remember-me, and
    /// at the next start it gives the user's OAuth2 token back. It also refreshes that token.
    /// </summary>
    public interface IUserPersistService : IUserRefreshService
    {
        Task<string> GetPersistToken(OAuth2Token token);

        Task<OAuth2Token> GetRestoredUser(string persistToken);
    }
}

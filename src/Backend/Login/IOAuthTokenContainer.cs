using System.Threading.Tasks;

namespace Sydenor.Backend.Login
{
    /// <summary>
    /// Gives the current access token to one request, bound to that request's cancellation.
    /// </summary>
    public interface IOAuthTokenContainer
    {
        Task<string> GetAccessTokenAsync();

        /// <summary>
        /// Marks the grant as refused by the server, so that the next token read waits for a
        /// refreshed one.
        /// </summary>
        void InvalidateGrantToken();
    }
}

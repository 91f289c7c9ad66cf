using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Login
{
    /// <summary>
    /// Read side of the user's OAuth token, for the code that sends authenticated requests.
    /// </summary>
    public interface IOAuthTokenProvider
    {
        bool HasUserToken { get; }

        string FirebaseUid { get; }

        Task<string> GetAccessTokenAsync(CancellationToken ct, bool force = false);

        void InvalidateGrantToken(CancellationToken ct);

        IOAuthTokenContainer GetTokenContainer(CancellationToken ct);
    }
}

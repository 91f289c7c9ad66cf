/*
 * Loads required user data under cancellation; a separate flag reports when it is ready.
 */
namespace Sydenor.Backend
{
    using System.Threading;
    using System.Threading.Tasks;

    public interface IUserMandatoryDataLoader
    {
        Task<bool> MandatoryDataInit(CancellationToken ct);

        bool MandatoryDataReady { get; }
    }
}

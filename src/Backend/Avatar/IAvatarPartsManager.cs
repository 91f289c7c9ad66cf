namespace Sydenor.Backend.Avatar
{
    using System.Threading;
    using System.Threading.Tasks;
    using Backend.Avatar.Model;

    /// <summary>
    /// Part management interface for handling avatar custom
    /// part choice
    /// </summary>
    public interface IAvatarPartsManager
    {

        /// <summary>
        /// Returns an array of every part the user may choose.
        /// </summary>
        Task<PartDetail[]> GetAllAvailablePartsAsync(CancellationToken ct = default);
    }
}

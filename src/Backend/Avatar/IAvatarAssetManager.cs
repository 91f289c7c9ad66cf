namespace Sydenor.Backend.Avatar
{
    using System.Threading;
    using System.Threading.Tasks;
    using Backend.Avatar.Model;

    /// <summary>
    /// Resolves part ids to URLs for model and texture downloads or cached copies.
    /// </summary>
    public interface IAvatarAssetManager
    {

        /// <summary>
        /// Retrive Model download/cache url for the given part Id
        /// </summary>
        /// <param name="id">Part Id</param>
        /// <returns>Url or null</returns>
        Task<string> GetModelAsync(string id, CancellationToken ct = default);

        /// <summary>
        /// Retrive Texture download/cache url for the given part Id
        /// </summary>
        /// <param name="id">Part Id</param>
        /// <returns>Url or null</returns>
        Task<string> GetTextureAsync(string id, CancellationToken ct = default);
    }
}

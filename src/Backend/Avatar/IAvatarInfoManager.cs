namespace Sydenor.Backend.Avatar
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Backend.Avatar.Model;

    /// <summary>
    /// Avatar Info Interface for managing Avatar User Related Information
    /// </summary>
    public interface IAvatarInfoManager
    {
        /// <summary>
        /// Get User Avatar Setup
        /// </summary>
        /// <param name="firebaseUid"></param>
        Task<UserAvatarSetup> GetUserAvatarSetupAsync(string firebaseUid, CancellationToken ct = default);

        /// <summary>
        /// Get current User's Avatar Setup
        /// </summary>
        Task<UserAvatarSetup> GetCurrentUserAvatarSetupAsync(CancellationToken ct = default);

        /// <summary>
        /// Set an user avatar preset
        /// </summary>
        /// <param name="presetId"></param>
        /// <param name="colorAsHex"></param>
        /// <returns></returns>
        Task<UserAvatarSetup> SetUserAvatarPresetAsync(string presetId, string colorAsHex, CancellationToken ct = default);

        /// <summary>
        /// Get all user preset
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<UserAvatarPresetData>> GetAllUserAvatarPresetsAsync(CancellationToken ct = default);

        /// <summary>
        /// Set a part detail for user avatar
        /// </summary>
        /// <param name="partId">Part Id</param>
        /// <param name="colorHex">7 char long HEX string <code>(#00FC00) or (#000)</code></param>
        /// <returns></returns>
        Task<UserAvatarSetup> SetUserAvatarPartAsync(string partId, string colorHex, CancellationToken ct = default);

        /// <summary>
        /// Update a part detail for user avatar
        /// </summary>
        /// <param name="partId">Part Id</param>
        /// <param name="colorHex">7 char long HEX string <code>(#00FC00) or (#000)</code></param>
        /// <returns>Response</returns>
        Task<UserAvatarSetup> UpdateUserAvatarPartAsync(string partId, string colorHex, CancellationToken ct = default);

        /// <summary>
        /// Get all avatar category
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<AvatarCategory>> GetAllAvatarCategoryAsync(CancellationToken ct = default);

        /// <summary>
        /// Get avatar category parts
        /// </summary>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        Task<IEnumerable<AvatarCategoryPart>> GetUserAvatarCategoryPartsAsync(string categoryId, CancellationToken ct = default);
    }
}

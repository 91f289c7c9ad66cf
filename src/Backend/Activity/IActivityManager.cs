namespace Sydenor.Backend.Activity
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using global::Sydenor.Backend.Refreshing;

    /// <summary>
    /// Manager handling local activities.
    /// </summary>
    public interface IActivityManager : IRefreshable
    {
        /// <summary>
        /// Call before the other members are used.
        /// </summary>
        void Init();

        /// <summary>
        /// Local activities that have not yet been imported.
        /// </summary>
        IReadOnlyList<ActivityData> GetAllNotImported();

        void Save(ActivityData activity);

        void StartImport(ActivityData activity);

        /// <summary>
        /// Used to remove log file and invalidate cache.
        /// </summary>
        void DeleteActivity(ActivityData activity);

        /// <summary>
        /// Keyed by the local id, not by the API id.
        /// </summary>
        bool IsSending(int localId);

        /// <summary>
        /// Gets an activity from the API.
        /// </summary>
        /// <returns>An activity reloaded from the API or null if it fails</returns>
        Task<ActivityApiData> GetActivityFromApi(int id, CancellationToken token);
    }
}

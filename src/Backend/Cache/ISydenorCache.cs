/*
 * A typed cache keyed by string id, offering plain reads, forced refreshes, deletion, three kinds
 * of cleanup, and updates from either an already-created task or a function.
 */
namespace Sydenor.Backend.Cache
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public interface ISydenorCache<T>
    {
        Task<T> GetAsync(string id, CancellationToken ct = default);

        Task<T> GetForceRefreshAsync(string id, CancellationToken ct = default);

        Task DeleteItemAsync(string id, CancellationToken ct = default);

        Task CleanUnusedItemsAsync(CancellationToken ct = default);

        Task CleanOversizeItemsAsync(CancellationToken ct = default);

        Task CleanUpAsync(CancellationToken ct = default);

        Task<T> UpdateAsync(string id, Task<T> updateTask, CancellationToken ct = default);

        /// <summary>
        /// Unlike the overload above, the update function receives a T and returns the task that
        /// yields the new value.
        /// </summary>
        Task<T> UpdateAsync(string id, Func<T, Task<T>> updateFnc, CancellationToken ct = default);
    }
}

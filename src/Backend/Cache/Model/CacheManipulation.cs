/*
 * Describes a change to the cache and wraps it in a queued job. It uses the same nested-task
 * completion pattern as lookups.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Sydenor.Backend.Cache.Model
{
    internal class CacheManipulation
    {
        /// <summary>
        /// Id defaults to null when not given; the update subclass always passes one.
        /// </summary>
        public CacheManipulation(CacheManipulationType type, [CanBeNull] string id = default)
        {
            Type = type;
            Id = id;
        }

        public CacheManipulationType Type { get; }

        [CanBeNull]
        public string Id { get; }
    }

    internal class UpdateCacheManipulation<T> : CacheManipulation
    {
        /// <summary>
        /// Type is fixed to UpdateItem. UpdateFnc takes a T and returns a task producing a new T.
        /// </summary>
        public UpdateCacheManipulation(string id, [NotNull] Func<T, Task<T>> updateFnc) : base(
            CacheManipulationType.UpdateItem, id)
        {
            UpdateFnc = updateFnc;
        }

        public Func<T, Task<T>> UpdateFnc { get; }
    }

    internal class ManipulationCacheResolve : BaseCacheResolve
    {
        /// <summary>
        /// The completion source's result is an inner Task, so awaiting CommonCompletionTask yields
        /// only that task. It must be awaited too to see the manipulation finish or fail.
        /// </summary>
        public ManipulationCacheResolve(CacheManipulation manipulation,
            TaskCompletionSource<Task> completionSource, CancellationToken ct) : base(CacheJobType.Manipulation, ct)
        {
            this.Manipulation = manipulation;
            this.CompletionSource = completionSource;
        }

        public ManipulationCacheResolve(CacheManipulation manipulation, CancellationToken ct) : this(manipulation,
            new TaskCompletionSource<Task>(), ct)
        {
        }

        public CacheManipulation Manipulation { get; }
        public TaskCompletionSource<Task> CompletionSource { get; }
        public override Task CommonCompletionTask => CompletionSource?.Task;
    }
}

/*
 * Hands out cancellation token sources by definition and caches them in one dictionary, so every
 * caller asking for the same definition gets the same instance. A source whose definition has a
 * parent is created linked to the parent's token, so cancelling a parent also cancels every child
 * created from it. All dictionary access is under a lock on the dictionary. Cancelling and
 * disposing happen outside the lock. A source cancelled with Cancel alone stays in the cache, so
 * later requests get the already cancelled source until Dispose or CancelAndDispose removes it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Sydenor.Backend.Common.Cancellation
{
    /// <summary>
    /// Creates each source when first asked for and keeps it, linked to its parent's source. A
    /// cancelled source stays cancelled until it is disposed; the next request then creates a new
    /// one.
    /// </summary>
    public class CancellationSourceProvider : ICancellationSourceProvider
    {
        /// <summary>
        /// Keyed by definition, so lookups depend on how TokenSourceDefinition compares for
        /// equality; one entry per definition at most.
        /// </summary>
        private readonly Dictionary<TokenSourceDefinition, CancellationTokenSource> sources =
            new Dictionary<TokenSourceDefinition, CancellationTokenSource>();

        public CancellationTokenSource GetRootTokenSource()
        {
            return GetSource(CancellationTokenSourceDefinitions.RootTokenDefinition);
        }

        public CancellationTokenSource GetCustomChildRootTokenSource(string id)
        {
            return GetSource(CancellationTokenSourceDefinitions.RootTokenDefinition.GetChildDefinition(id));
        }

        public CancellationTokenSource GetOperationTokenSource()
        {
            return GetSource(CancellationTokenSourceDefinitions.OperationTokenDefinition);
        }

        public CancellationTokenSource GetUserOperationTokenSource()
        {
            return GetSource(CancellationTokenSourceDefinitions.UserOperationTokenDefinition);
        }

        public CancellationTokenSource GetCustomChildUserOperationSource(string id)
        {
            return GetSource(CancellationTokenSourceDefinitions.UserOperationTokenDefinition.GetChildDefinition(id));
        }

        public CancellationTokenSource GetCustomChildOperationSource(string id)
        {
            return GetSource(CancellationTokenSourceDefinitions.OperationTokenDefinition.GetChildDefinition(id));
        }

        /// <summary>
        /// Cancels only a source that was already created; an unknown definition is ignored rather
        /// than created just to be cancelled.
        /// </summary>
        public void Cancel(TokenSourceDefinition tsId)
        {
            CancellationTokenSource source;
            lock (sources)
            {
                if (!sources.TryGetValue(tsId, out source))
                {
                    return;
                }
            }

            // Outside the lock: callbacks registered on the tokens run during Cancel.
            source.Cancel();
        }

        /// <summary>
        /// Cancel runs first so holders of the old token see cancellation; Dispose then drops the
        /// entry and everything below it, so the next Get creates a fresh source.
        /// </summary>
        public void CancelAndDispose(TokenSourceDefinition tsId)
        {
            Cancel(tsId);
            Dispose(tsId);
        }

        /// <summary>
        /// Releases the source and every source below it.
        /// </summary>
        public void Dispose(TokenSourceDefinition tsId)
        {
            List<CancellationTokenSource> removed;
            lock (sources)
            {
                // Chooses every cached key for which tsId.IsSelfOrAncestorOf is true; the ToList
                // calls take a snapshot because removing from a dictionary while enumerating its
                // keys would throw.
                var definitions = sources.Keys.Where(tsId.IsSelfOrAncestorOf).ToList();
                removed = definitions.Select(d => sources[d]).ToList();
                definitions.ForEach(d => sources.Remove(d));
            }

            // Disposal happens after the lock is released, so work triggered by disposal cannot
            // block other callers of the provider.
            removed.ForEach(s => s.Dispose());
        }

        /// <summary>
        /// Empties the whole cache; a later Get call still works and starts again from new sources.
        /// </summary>
        public void Dispose()
        {
            List<CancellationTokenSource> removed;
            lock (sources)
            {
                removed = sources.Values.ToList();
                sources.Clear();
            }

            removed.ForEach(s => s.Dispose());
        }

        /// <summary>
        /// Builds the chain from the root down, creating missing parents first. For example, a
        /// custom child of the operation definition, asked for first, creates the operation source
        /// (and any parent it has), then the child linked to it.
        /// </summary>
        private CancellationTokenSource GetSource(TokenSourceDefinition definition)
        {
            lock (sources)
            {
                if (sources.TryGetValue(definition, out var source))
                {
                    return source;
                }

                // The recursive GetSource call runs inside the same lock; C# lock is re-entrant
                // for the owning thread, so this does not deadlock.
                source = definition.Parent == null
                    ? new CancellationTokenSource()
                    : CancellationTokenSource.CreateLinkedTokenSource(GetSource(definition.Parent).Token);
                sources[definition] = source;
                return source;
            }
        }
    }
}

/*
 * Hands out CancellationTokenSource instances: a root, an operation and a user-operation source,
 * plus child sources looked up by string id; any source named by a TokenSourceDefinition can be
 * cancelled, disposed, or cancelled and then disposed in one call.
 */
namespace Sydenor.Backend.Common.Cancellation
{
    using System;
    using System.Threading;

    /// <summary>
    /// Abstract interface for keeping provisioning TokenSources Instances
    /// </summary>
    public interface ICancellationSourceProvider : IDisposable
    {
        CancellationTokenSource GetRootTokenSource();

        CancellationTokenSource GetCustomChildRootTokenSource(string id);

        CancellationTokenSource GetOperationTokenSource();

        CancellationTokenSource GetUserOperationTokenSource();

        CancellationTokenSource GetCustomChildUserOperationSource(string id);

        CancellationTokenSource GetCustomChildOperationSource(string id);

        void Cancel(TokenSourceDefinition tsId);

        void CancelAndDispose(TokenSourceDefinition tsId);

        void Dispose(TokenSourceDefinition tsId);
    }
}

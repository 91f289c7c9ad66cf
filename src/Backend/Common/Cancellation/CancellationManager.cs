/*
 * Hands out and cancels cancellation tokens at three levels (root, operation and user operation),
 * plus child tokens under each level keyed by a string id. All the work is passed to an
 * ICancellationSourceProvider. Each cancel method calls the provider with the matching definition
 * and then logs. Each getter reads Token from whatever source the provider returns at the moment
 * of the call. A caller therefore holds the token of the source that existed when it asked, and
 * must ask again to see any source the provider creates later.
 */
using System;
using System.Threading;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;

namespace Sydenor.Backend.Common.Cancellation
{
    public class CancellationManager : ICancellationManager
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly ICancellationSourceProvider cancellationSourceProvider;

        /// <summary>
        /// A null argument does not throw. The constructor instead resolves the provider from the
        /// Caliburn.Micro IoC container, so tests can pass a fake and production code can pass
        /// null.
        /// </summary>
        public CancellationManager(ICancellationSourceProvider cancellationSourceProvider)
        {
            this.cancellationSourceProvider = cancellationSourceProvider ??
                                              IoC.Get<ICancellationSourceProvider>();
        }

        public void CancelAllOperations()
        {
            // Only the operation definition is passed to the provider. Whether any other token is
            // affected depends on how the provider links definitions.
            cancellationSourceProvider.Cancel(CancellationTokenSourceDefinitions.OperationTokenDefinition);
            log.Info("All API operation was canceled");
        }

        public void CancelAllUserOperation()
        {
            cancellationSourceProvider.Cancel(CancellationTokenSourceDefinitions.UserOperationTokenDefinition);
            log.Info("All user operation was canceled");
        }
        
        public void CancelAll()
        {
            cancellationSourceProvider.Cancel(CancellationTokenSourceDefinitions.RootTokenDefinition);
            log.Info("All tokens was canceled");
        }
        
        /// <summary>
        /// The child definition is derived from the user-operation definition and the id, so the
        /// same id always names the same child. With reinit true the source is cancelled and
        /// disposed; otherwise it is only cancelled.
        /// </summary>
        public void CancelCustomChildUserToken(string id, bool reinit = false)
        {
            var tsd = CancellationTokenSourceDefinitions.UserOperationTokenDefinition.GetChildDefinition(id);
            CancelCustomToken(tsd, reinit);
            log.Info("Custom user operation token with id {0} was canceled", id);
        }

        public void CancelCustomChildOperationToken(string id, bool reinit = false)
        {
            var tsd = CancellationTokenSourceDefinitions.OperationTokenDefinition.GetChildDefinition(id);
            CancelCustomToken(tsd, reinit);
            log.Info("Custom operation token with id {0} was canceled", id);
        }
        
        public void CancelCustomChildRootToken(string id, bool reinit = false)
        {
            var tsd = CancellationTokenSourceDefinitions.RootTokenDefinition.GetChildDefinition(id);
            CancelCustomToken(tsd, reinit);
            log.Info("Custom root token with id {0} was canceled", id);
        }
        
        /// <summary>
        /// Shared by all three child cancel methods. When reinit is true, CancelAndDispose is used
        /// so the provider can let go of the cancelled source. When reinit is false, the provider
        /// keeps the cancelled source under that definition.
        /// </summary>
        private void CancelCustomToken(TokenSourceDefinition tsd, bool reinit)
        {
            if (reinit)
            {
                cancellationSourceProvider.CancelAndDispose(tsd);
            }
            else
            {
                cancellationSourceProvider.Cancel(tsd);
            }
        }

        /// <summary>
        /// Disposes the user-operation definition through the provider without calling Cancel here
        /// first. Any cancel has to come from an earlier CancelAllUserOperation call.
        /// </summary>
        public void UserInit()
        {
            cancellationSourceProvider.Dispose(CancellationTokenSourceDefinitions.UserOperationTokenDefinition);
            log.Info("All user operation was disposed / restarted");
        }

        public CancellationToken GetOperationToken()
        {
            return cancellationSourceProvider.GetOperationTokenSource().Token;
        }

        public CancellationToken GetUserOperationToken()
        {
            return cancellationSourceProvider.GetUserOperationTokenSource().Token;
        }
        
        public CancellationToken GetRootToken()
        {
            return cancellationSourceProvider.GetRootTokenSource().Token;
        }
        
        /// <summary>
        /// The id selects a child under the user-operation level. Use the same id here and in
        /// CancelCustomChildUserToken to cancel the token obtained.
        /// </summary>
        public CancellationToken GetCustomChildUserOperationToken(string id)
        {
            return cancellationSourceProvider.GetCustomChildUserOperationSource(id).Token;
        }

        public CancellationToken GetCustomChildOperationToken(string id)
        {
            return cancellationSourceProvider.GetCustomChildOperationSource(id).Token;
        }

        public CancellationToken GetCustomChildRootToken(string id)
        {
            return cancellationSourceProvider.GetCustomChildRootTokenSource(id).Token;
        }

        /// <summary>
        /// The explicit cast requires the provider to implement IDisposable. The null-conditional
        /// operator only skips a null reference.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)cancellationSourceProvider)?.Dispose();
        }
    }
}

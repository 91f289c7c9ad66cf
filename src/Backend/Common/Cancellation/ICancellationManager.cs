namespace Sydenor.Backend.Common.Cancellation
{
    using System;

    /// <summary>
    ///     Cancelation Manager Interface
    /// </summary>
    public interface ICancellationManager : ICancellationTokenProvider, IDisposable
    {
        // --- CANCELLATION ---

        /// <summary> Cancel Operation </summary> 
        void CancelAllOperations();

        /// <summary> Cancel User operation </summary>
        void CancelAllUserOperation();

        /// <summary> Cancel ALL operations and Root operation </summary>
        void CancelAll();

        /// <summary>
        /// When reinit is true a fresh child source replaces the cancelled one, so later calls with
        /// the same id receive a live token.
        /// </summary>
        void CancelCustomChildUserToken(string id, bool reinit = false);

        void CancelCustomChildOperationToken(string id, bool reinit = false);

        void CancelCustomChildRootToken(string id, bool reinit = false);

        // --- INIT ---        
        void UserInit();
    }
}

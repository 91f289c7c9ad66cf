namespace Sydenor.Backend.Common.Cancellation
{
    using System.Threading;

    /// <summary>
    /// Abstract interface for providing CancellationTokens
    /// </summary>
    public interface ICancellationTokenProvider
    {
        /// <summary>  Cancel ALL operation Tokens </summary>
        CancellationToken GetOperationToken();
        /// <summary> Cancel User operation Tokens </summary>
        CancellationToken GetUserOperationToken();
        /// <summary> Cancel root and user and operation Tokens </summary>
        CancellationToken GetRootToken();



        /// <summary> Cancel user and operation Children Tokens by id </summary>
        CancellationToken GetCustomChildUserOperationToken(string id);
        /// <summary> Cancel operation Children Token by id </summary>
        CancellationToken GetCustomChildOperationToken(string id);

        /// <summary> Cancel root, user and operation Children Tokens by id </summary>
        CancellationToken GetCustomChildRootToken(string id);
    }
}

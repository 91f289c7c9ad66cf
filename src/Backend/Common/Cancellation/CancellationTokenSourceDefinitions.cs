namespace Sydenor.Backend.Common.Cancellation
{
    /// <summary>
    /// The fixed sources: root, under it all operations, under those the operations of the
    /// logged-in user.
    /// </summary>
    public static class CancellationTokenSourceDefinitions
    {
        public static readonly TokenSourceDefinition RootTokenDefinition =
            new TokenSourceDefinition("root");

        public static readonly TokenSourceDefinition OperationTokenDefinition =
            RootTokenDefinition.GetChildDefinition("operation");

        public static readonly TokenSourceDefinition UserOperationTokenDefinition =
            OperationTokenDefinition.GetChildDefinition("userOperation");
    }
}

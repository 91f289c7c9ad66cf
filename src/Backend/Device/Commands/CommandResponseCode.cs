namespace Sydenor.Backend.Device.Commands
{
    /// <summary>
    /// Outcome reported to a command's response action; Timeout when no answer came in time.
    /// </summary>
    public enum CommandResponseCode
    {
        Success = 0,
        NotSupported,
        OperationFailed,
        Timeout
    }
}

/*
 * States of an asynchronous API call; None is the zero default.
 */
namespace Sydenor.Backend.Activity.AsyncState
{
    public enum ApiAsyncState
    {
        None = 0,
        Canceled,
        Failed,
        Succeeded,
        Running,
        Pending
    }
}

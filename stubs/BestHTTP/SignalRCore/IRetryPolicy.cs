// Stand-in for BestHTTP's SignalR Core IRetryPolicy: the delay before the next reconnect attempt, or null to give up.
using System;

namespace BestHTTP.SignalRCore
{
    public interface IRetryPolicy
    {
        TimeSpan? GetNextRetryDelay(RetryContext context);
    }
}

// Stand-in for BestHTTP's SignalR Core RetryContext: what a reconnect policy is told about the reconnect so far.
using System;

namespace BestHTTP.SignalRCore
{
    public struct RetryContext
    {
        public uint PreviousRetryCount;

        public TimeSpan ElapsedTime;

        public string RetryReason;
    }
}

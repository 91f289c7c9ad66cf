// Stand-in part of BestHTTP's SignalR Core: hands a BestHTTP reconnect policy on to the Microsoft SignalR client.
using System;
using MsRetryContext = Microsoft.AspNetCore.SignalR.Client.RetryContext;
using MsRetryPolicy = Microsoft.AspNetCore.SignalR.Client.IRetryPolicy;

namespace BestHTTP.SignalRCore
{
    internal sealed class RetryPolicyAdapter : MsRetryPolicy
    {
        private readonly IRetryPolicy policy;

        public RetryPolicyAdapter(IRetryPolicy policy)
        {
            this.policy = policy;
        }

        public TimeSpan? NextRetryDelay(MsRetryContext retryContext)
        {
            return policy.GetNextRetryDelay(new RetryContext
            {
                PreviousRetryCount = (uint)retryContext.PreviousRetryCount,
                ElapsedTime = retryContext.ElapsedTime,
                RetryReason = retryContext.RetryReason?.Message
            });
        }
    }
}

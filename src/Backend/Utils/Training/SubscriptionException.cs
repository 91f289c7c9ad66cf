/*
 * An entry failure caused by subscription limits. Along with the base reason and messages, it
 * records which LimitedAccessType blocked access.
 */
using Sydenor.Backend.User.Subscription;

namespace Sydenor.Backend.Utils.Training
{
    public class SubscriptionException : EnterTrainingOrWatchException
    {
        public LimitedAccessType LimitedAccessType { get; }

        public SubscriptionException(LimitedAccessType limitedAccessType, FailReason reason, string message,
            string localizedDescription) : base(reason, message, localizedDescription)
        {
            LimitedAccessType = limitedAccessType;
        }
    }
}

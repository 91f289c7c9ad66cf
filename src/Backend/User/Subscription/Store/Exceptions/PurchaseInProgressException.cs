/*
 * Thrown when Purchase or Restore runs while a purchase awaits its result.
 */
using System;

namespace Sydenor.Backend.User.Subscription.Store.Exceptions
{
    public class PurchaseInProgressException : Exception
    {
        public PurchaseInProgressException(string message) : base(message) { }
    }
}

/*
 * Thrown when Purchase or Restore runs before the store has finished initializing.
 */
using System;

namespace Sydenor.Backend.User.Subscription.Store.Exceptions
{
    public class PurchaseNotInitializedException : Exception
    {
        public PurchaseNotInitializedException(string message) : base(message) { }
    }
}

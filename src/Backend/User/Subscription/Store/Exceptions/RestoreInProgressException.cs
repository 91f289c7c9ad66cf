/*
 * Thrown when Purchase or Restore runs while a restore awaits completion.
 */
using System;

namespace Sydenor.Backend.User.Subscription.Store.Exceptions
{
    public class RestoreInProgressException : Exception
    {
        public RestoreInProgressException(string message) : base(message) { }
    }
}

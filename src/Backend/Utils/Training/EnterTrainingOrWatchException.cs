/*
 * An exception for failed entry into a training or watch session. Message carries the technical
 * detail, Reason carries the FailReason code, and LocalizedDescription carries the I18n text.
 */
using System;

namespace Sydenor.Backend.Utils.Training
{
    public class EnterTrainingOrWatchException : Exception
    {
        public string LocalizedDescription { get; }
        public FailReason Reason { get; }

        public EnterTrainingOrWatchException(FailReason reason, string message, string localizedDescription) : base(message)
        {
            Reason = reason;
            LocalizedDescription = localizedDescription;
        }
    }
}

/*
 * States of sending an activity; None, zero, is the default value.
 */
namespace Sydenor.Backend.Activity
{
    public enum ActivitySendState
    {
        None = 0,
        Sending,
        Success,
        Error
    }
}

/*
 * States of importing an activity; None is zero, the default value.
 */
namespace Sydenor.Backend.Activity
{
    public enum ActivityImportState
    {
        None = 0,
        Importing,
        Success,
        Error,
        Pending
    }
}

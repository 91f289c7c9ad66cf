/*
 * Translates an upload send state into the import state with the same meaning.
 */
namespace Sydenor.Backend.Activity
{
    public static class ActivitySendStateExtension
    {
        public static ActivityImportState ToImportState(this ActivitySendState thiz)
        {
            switch (thiz)
            {
                case ActivitySendState.Error: return ActivityImportState.Error;
                case ActivitySendState.Sending: return ActivityImportState.Importing;
                case ActivitySendState.Success: return ActivityImportState.Success;
            }

            // Any value outside the three listed cases yields None.
            return ActivityImportState.None;
        }
    }
}

namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// Published on the current thread when an activity's import starts or completes, keyed by
    /// the activity's local id. ActivityId is the server's id of the imported activity, 0 until
    /// the import has completed.
    /// </summary>
    public class ActivityImportRefreshedMessage
    {
        public int LocalId { get; }
        public int ActivityId { get; }
        public ActivityImportData Import { get; }

        public ActivityImportRefreshedMessage(int localId, int activityId, ActivityImportData import)
        {
            LocalId = localId;
            ActivityId = activityId;
            Import = import;
        }
    }
}

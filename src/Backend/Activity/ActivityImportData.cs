using System;

namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// The server-side import of an uploaded activity: its async import id, how far it got, and
    /// the server's detail when it failed. Saved with the activity, so polling can resume after a
    /// restart.
    /// </summary>
    [Serializable]
    public class ActivityImportData
    {
        public string Id;
        public ActivityImportState State;
        public string Error;
    }
}

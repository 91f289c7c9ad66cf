using System;

namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// Outcome of an FTP test ride; NewValue is the FTP in watts it found, set only on success.
    /// </summary>
    [Serializable]
    public class ActivityFtpTestResult
    {
        public bool Success;
        public int NewValue;
    }
}

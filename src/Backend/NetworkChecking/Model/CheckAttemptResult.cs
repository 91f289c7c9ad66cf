/*
 * Outcome of one reachability attempt: its kind and, when something went wrong, the exception
 * behind it; Error is null when none is given.
 */
using System;

namespace Sydenor.Backend.NetworkChecking.Model
{
    public class CheckAttemptResult
    {
        public CheckAttemptResult(CheckAttemptResultType type, Exception error = null)
        {
            Type = type;
            Error = error;
        }

        public CheckAttemptResultType Type { get; }

        public Exception Error { get; }
    }
}

// Stand-in for Backtrace's BacktraceReport: a crash report with its message and attributes.
using System;
using System.Collections.Generic;

namespace Backtrace.Unity.Model
{
    public class BacktraceReport
    {
        public BacktraceReport(string message, Dictionary<string, string> attributes = null)
        {
            Message = message;
            Attributes = attributes ?? new Dictionary<string, string>();
        }

        public BacktraceReport(Exception exception, Dictionary<string, string> attributes = null)
            : this(exception.Message, attributes)
        {
            Exception = exception;
        }

        public string Message { get; }

        public Exception Exception { get; }

        public Dictionary<string, string> Attributes { get; }
    }
}

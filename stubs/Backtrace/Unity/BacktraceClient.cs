// Stand-in for the Backtrace crash-report client: an outside service, so reports that pass the skip
// filter are kept in memory with the client's attributes and sent nowhere.
using System;
using System.Collections.Generic;
using Backtrace.Unity.Model;
using Backtrace.Unity.Types;

namespace Backtrace.Unity
{
    public class BacktraceClient
    {
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        public BacktraceClient(string token)
        {
            Token = token;
        }

        public string Token { get; }

        public Func<ReportFilterType, Exception, string, bool> SkipReport { get; set; }

        public List<BacktraceReport> Reports { get; } = new List<BacktraceReport>();

        /// <summary>
        /// Every report that any client kept, oldest first, for a test to read.
        /// </summary>
        public static List<BacktraceReport> AllReports { get; } = new List<BacktraceReport>();

        public void SetAttributes(Dictionary<string, string> values)
        {
            foreach (var pair in values)
            {
                attributes[pair.Key] = pair.Value;
            }
        }

        public void Send(string message)
        {
            if (SkipReport?.Invoke(ReportFilterType.Message, null, message) != true)
            {
                Send(new BacktraceReport(message));
            }
        }

        public void Send(Exception exception)
        {
            if (SkipReport?.Invoke(ReportFilterType.Exception, exception, exception.Message) != true)
            {
                Send(new BacktraceReport(exception));
            }
        }

        public void Send(BacktraceReport report)
        {
            foreach (var pair in attributes)
            {
                if (!report.Attributes.ContainsKey(pair.Key))
                {
                    report.Attributes[pair.Key] = pair.Value;
                }
            }
            lock (Reports)
            {
                Reports.Add(report);
            }
            lock (AllReports)
            {
                AllReports.Add(report);
            }
        }
    }
}

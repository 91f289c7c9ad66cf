/*
 * Decides whether an error report should be dropped before it reaches Backtrace. When there is no
 * exception, ClientSkipReport matches only the message text. Otherwise it checks the exception by
 * type, then its StrictToString text against known network and device failure messages, then its
 * stack trace. The stack trace check keeps process-wide memory of exceptions raised from Update,
 * LateUpdate or FixedUpdate, so an exception with the same trace and message is let through once
 * and skipped on every later frame.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Backtrace.Unity.Types;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Logging {

    public static class BacktraceFilter {

        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// The key is the stack trace concatenated with the message. Entries live for the whole
        /// process and are never removed.
        /// </summary>
        private static readonly HashSet<string> reportedUpdateExceptions = new HashSet<string>();

        private static readonly Regex ignoredByStacktrace = new Regex(
                @"(UnityEngine\.UI\.FontUpdateTracker\.RebuildForFont)",
                RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);

        /// <summary>
        /// The pattern is matched anywhere in the text and ignores case. Besides English network
        /// errors, it includes localized variants of the unreachable-host and failed-connection
        /// messages.
        /// </summary>
        private static readonly Regex ignoredByMessage = new Regex(@"(WebException:( Error:?)? (NameResolutionFailure|ConnectFailure|getting response stream|The request was canceled))|"
                + @"(IOException: Unable to read data from the transport connection)|(The remote server returned an error: \(404\) Not Found)|(Error: SecureChannelFailure \(Unable to read data from the transport connection: Network subsystem is down\.\))|"
                + @"(The socket has been shut down)|(The operation has timed out)|(Connection timed out)|(A task was canceled\.)|(Connection reset by peer)|"
                + @"(A socket operation was attempted to an unreachable network)|(A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond\.)|"
                + @"(The requested address is not valid in this context)|(Network is unreachable)|(No route to host)|(A socket operation was attempted to an unreachable host\.)|"
                + @"(Tentativo di operazione del socket verso un host non raggiungibile\.)|(Попытка установить соединение была безуспешной)|(En socket-handling blev forsøgt til en vært, der ikke kunne nås)|"
                + @"(Got null handle from IDXGIResource::GetSharedHandle)|(\[AVProVideo\] Error: Decode failed)|(Unable to cast object of type 'RouteInfoData' to type 'IList'\.)|"
                + @"(<RI\.Hid> Failed to create device file)",
                RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);

        /// <summary>
        /// Returns true when the report should be skipped, and the type argument plays no part in
        /// that decision. If any check throws, the error is logged as a warning and the report is
        /// kept, because the method returns false.
        /// </summary>
        public static bool ClientSkipReport(ReportFilterType type, Exception e, string msg) {

            if (e == null) {
                // With no exception only the message string is matched, and a null or empty
                // message keeps the report.
                return FilterByMessage(msg);
            }

            try {
                if (FilterByType(e)) {
                    return true;
                }
                if (FilterByMessage(e.StrictToString())) {
                    return true;
                }
                if (FilterByStackTrace(e)) {
                    return true;
                }
            } catch (Exception ex) {
                log.Warn(ex, "Unable to filter Backtrace report: " + ex.Message);
            }

            return false;
        }

        private static bool FilterByStackTrace(Exception e) {

            if (e.StackTrace == null) {
                return false;
            }

            // A cheap substring test for "Update" runs first. The six exact call patterns follow,
            // both with and without a space before the parentheses, since stack traces come in
            // both formats.
            if (e.StackTrace.Contains("Update")) {
                if (e.StackTrace.Contains(".Update()") || e.StackTrace.Contains(".Update ()")
                        || e.StackTrace.Contains(".LateUpdate()") || e.StackTrace.Contains(".LateUpdate ()")
                        || e.StackTrace.Contains(".FixedUpdate()") || e.StackTrace.Contains(".FixedUpdate ()")) {

                    // The first occurrence is recorded and still goes on to the regex check below;
                    // every repeat of the same trace and message returns true.
                    if (reportedUpdateExceptions.Contains(e.StackTrace + e.Message)) {
                        return true;
                    }
                    reportedUpdateExceptions.Add(e.StackTrace + e.Message);
                }
            }

            // Any other stack trace is skipped only if it passes through
            // FontUpdateTracker.RebuildForFont.
            return ignoredByStacktrace.IsMatch(e.StackTrace);
        }

        private static bool FilterByMessage(string message) {
            if (message.IsNullOrEmpty()) {
                return false;
            }
            return ignoredByMessage.IsMatch(message);
        }

        private static bool FilterByType(Exception e) {
            return false;
        }
    }
}

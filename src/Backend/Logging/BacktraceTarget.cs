/*
 * NLog target that echoes each log event to the Unity console and forwards errors to Backtrace.
 * Info, Debug and Trace go to Debug.Log and Warn goes to Debug.LogWarning. Task-scheduler
 * exception events are written only as Unity exceptions. Every other event is written as a warning
 * and sent to Backtrace, as the exception when one is attached or else as the rendered text.
 * Assert events can also pause the editor and throw.
 */
using System;

using AiUnity.Common.Extensions;
using AiUnity.Common.Log;
using AiUnity.Common.Types;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Common;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.Internal;
using AiUnity.NLog.Core.Layouts;
using AiUnity.NLog.Core.Targets;
using Backtrace.Unity;
using UnityEngine;

namespace Sydenor.Backend.Logging {
    [Target("Backtrace")]
    public class BacktraceTarget : TargetWithLayout, IUsesStackTrace {

        /// <summary>
        /// Renders the upper-case level, the logger name and the message, then a newline and the
        /// exception's full text only when an exception is attached.
        /// </summary>
        private const string LayoutDefault = "${level:uppercase=true} ${logger} - ${message}${onexception:${newline}}${exception:toString}";

        private readonly BacktraceClient backtraceClient;

        /// <summary>
        /// When true, Write drops every event, asserts included.
        /// </summary>
        public bool Disabled { get; set; }

        public BacktraceTarget(BacktraceClient client) {
            if (client == null) {
                throw new ArgumentNullException();
            }

            this.backtraceClient = client;
            Layout = LayoutDefault;
        }

        protected override void Write(LogEventInfo logEvent) {
            if (Disabled) {
                return;
            }

            var message = Layout.Render(logEvent);

            if (logEvent.Level.Has(LogLevels.Info) || logEvent.Level.Has(LogLevels.Debug) || logEvent.Level.Has(LogLevels.Trace)) {
                Debug.Log(message);
            } else if (logEvent.Level.Has(LogLevels.Warn)) {
                Debug.LogWarning(message);
            } else if (logEvent.Exception != null && logEvent.Message.StartsWith("TaskScheduler UnhandledException")) {
                Debug.LogException(logEvent.Exception);
            } else {
                Debug.LogWarning(message);
                if (logEvent.Exception == null) {
                    backtraceClient.Send(message);
                } else {
                    backtraceClient.Send(logEvent.Exception);
                }
            }

            // Runs after the level branches, so the event has already been written or sent before
            // Debug.Break and the throw. It happens only while the NLogManager AssertException
            // setting is on.
            if (logEvent.Level.Has(LogLevels.Assert) && NLogManager.Instance.AssertException) {
                Debug.Break();
                throw new AssertException(message, logEvent.Exception);
            }
        }

        /// <summary>
        /// Asks NLog to capture stack traces with source information for events routed to this
        /// target.
        /// </summary>
        public StackTraceUsage StackTraceUsage => StackTraceUsage.WithSource;
    }
}

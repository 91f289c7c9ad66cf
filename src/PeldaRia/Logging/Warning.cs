/*
 * Exception built from an NLog event so it can be reported as a warning. It takes its message from
 * the event's formatted message and its stack trace from the event's exception; when the event has
 * no exception, the stack trace is the call site rendered with its file name.
 */
using System;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.LayoutRenderers;

namespace PeldaRia.Logging
{
    class Warning : Exception
    {
        private readonly string stack;

        /// <summary>
        /// One renderer is shared by all instances.
        /// </summary>
        private static readonly CallSiteLayoutRenderer renderer = new CallSiteLayoutRenderer()
        {
            FileName = true
        };

        public Warning(LogEventInfo logEvent) : base(logEvent.FormattedMessage)
        {
            this.stack = !string.IsNullOrEmpty(logEvent.Exception?.StackTrace) ? logEvent.Exception.StackTrace : renderer.Render(logEvent);
        }

        public override string StackTrace => this.stack;
    }
}

using System;
using System.Reflection;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace PeldaRia.Utils
{
    public static class ExceptionUtils
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(ExceptionUtils));

        /// <summary>
        /// The exception's full text (type, message, inner exceptions and stack trace). Never
        /// throws: if the exception's own ToString fails, its type and message are returned.
        /// </summary>
        public static string StrictToString(this Exception exception)
        {
            if (exception == null)
            {
                return string.Empty;
            }

            try
            {
                return exception.ToString();
            }
            catch (Exception)
            {
                return exception.GetType().FullName + ": " + exception.Message;
            }
        }

        /// <summary>
        /// Calls every live handler of the event with args. An exception from a handler is logged
        /// (to logger, or to this class's logger when null) and the remaining handlers still run.
        /// A null event has no handlers.
        /// </summary>
        public static void SafeInvoke<T>(this WeakEvent<T> callback, object[] args, NLogger logger = null) where T : Delegate
        {
            if (callback == null)
            {
                return;
            }

            foreach (var handler in callback.GetHandlers())
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (Exception e)
                {
                    var cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    (logger ?? log).Error(cause, $"Event handler {handler.Method.DeclaringType?.Name}.{handler.Method.Name} failed: {cause.Message}");
                }
            }
        }

        /// <summary>
        /// SafeInvoke for handlers of the (sender, eventArgs) form.
        /// </summary>
        public static void SafeInvoke<T>(this WeakEvent<T> callback, object sender, object eventArgs, NLogger logger) where T : Delegate
        {
            SafeInvoke(callback, new[] { sender, eventArgs }, logger);
        }
    }
}

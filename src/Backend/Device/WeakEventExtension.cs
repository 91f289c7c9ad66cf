using System;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device
{
    public static class WeakEventExtension
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(WeakEventExtension));

        /// <summary>
        /// Raises a (sender, args) event; a failing handler is logged and the others still run.
        /// </summary>
        public static void Call<T>(this WeakEvent<EventHandler<T>> handler, object sender, T args)
        {
            handler.SafeInvoke(sender, args, log);
        }
    }
}

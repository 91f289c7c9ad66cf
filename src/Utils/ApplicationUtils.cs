using AiUnity.NLog.Core;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Utils
{
    public static class ApplicationUtils
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(ApplicationUtils));

        /// <summary>
        /// Ends the player with the given exit code; a non-zero code reports a failure.
        /// </summary>
        public static void Quit(int exitCode = 0)
        {
            log.Info($"Quitting application, exit code {exitCode}");
            Application.Quit(exitCode);
        }
    }
}

/*
 * Sets up logging once per process. Messages from every logger go to a file under Unity's
 * persistent data path and to the Unity console, and a static flag makes every later call return
 * at once.
 */
using System.IO;
using AiUnity.Common.Log;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.Targets;
using AiUnity.NLog.Unity;
using PeldaRia.Logging;
using UnityEngine;

namespace PeldaRia.Configurations
{
    /// <summary>
    /// Sends the log to a file under the data folder and to the Unity console; the second and later
    /// calls keep the configuration that the first one made.
    /// </summary>
    public static class LoggerConfigurator
    {
        /// <summary>
        /// Renders the time, the level in upper case, the logger name and the message, plus the
        /// full exception text on a new line when one is attached.
        /// </summary>
        private const string LogLayout = "${longdate} ${level:uppercase=true} ${logger} - ${message}${onexception:${newline}${exception:format=tostring}}";

        private static bool configured;

        public static void Configure()
        {
            if (configured)
            {
                return;
            }

            // The flag is set before any setup work, so a call that throws partway is not run
            // again by later calls.
            configured = true;
            // Registers the NLog items of the assembly that holds UnityApplicationLayoutRenderer,
            // so this configuration can use them.
            ConfigurationItemFactory.Default.RegisterItemsFromAssembly(typeof(UnityApplicationLayoutRenderer).Assembly);

            var configuration = NLogManager.Instance.Configuration;
            var file = new FileTarget
            {
                FileName = Path.Combine(Application.persistentDataPath, "logs", "sydenor.log"),
                Layout = LogLayout
            };
            configuration.AddTarget("File", file);
            // The file takes Info and above, while the console rule below takes only Warn and
            // above, so info lines appear only in the file.
            configuration.LoggingRules.Add(new LoggingRule("*", "*", LogLevels.Info | LogLevels.Warn | LogLevels.Error | LogLevels.Fatal | LogLevels.Assert, file));

            var console = new UnityConsoleTarget { Layout = LogLayout };
            configuration.AddTarget("UnityConsole", console);
            configuration.LoggingRules.Add(new LoggingRule("*", "*", LogLevels.Warn | LogLevels.Error | LogLevels.Fatal | LogLevels.Assert, console));

            configuration.InitializeAll();
            // Loggers created before this call pick up the new targets and rules.
            NLogManager.Instance.ReconfigExistingLoggers();
        }
    }
}

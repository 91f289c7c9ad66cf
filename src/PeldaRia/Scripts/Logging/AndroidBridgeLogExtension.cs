// ReSharper disable once CheckNamespace
namespace PeldaRia.Scripts.Logging
{
    public static class AndroidBridgeLogExtension
    {
        /// <summary>
        /// Forwards a message to the NLog logger prefixed with "{name} log: ". VERBOSE and DEBUG
        /// are dropped unless debugEnabled is true, INFO and WARN keep their level, and every other
        /// priority is logged as Error.
        /// </summary>
        internal static void Log(this AiUnity.NLog.Core.NLogger logger, AndroidLogPriority priority, bool debugEnabled, string name, string message)
        {
            switch (priority)
            {
                case AndroidLogPriority.VERBOSE:
                case AndroidLogPriority.DEBUG:
                    if (debugEnabled)
                    {
                        logger.Debug($"{name} log: " + message);
                    }
                    break;
                case AndroidLogPriority.INFO:
                    logger.Info($"{name} log: " + message);
                    break;
                case AndroidLogPriority.WARN:
                    logger.Warn($"{name} log: " + message);
                    break;
                default:
                    logger.Error($"{name} log: " + message);
                    break;
            }
        }
    }
}

/*
 * Extension methods on NLogger that let a message through only the first time a given combination
 * of objects is seen, per user or per app. CountHash reduces the objects to a hash, which is
 * checked and recorded in the static LogOnceManager. The OncePer methods return the logger on
 * first sight and null afterwards, so callers must null-check the result. The Or-Debug helpers can
 * log the repeats at Debug level instead.
 */
using System;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;

namespace Sydenor.Backend.Logging {

    public static class LogOnceExtension {

        /// <summary>
        /// Resolved from Caliburn.Micro IoC when the static class is first initialized, and it can
        /// be replaced through the setter.
        /// </summary>
        public static LogOnceManager Manager { get; set; } = IoC.Get<LogOnceManager>();

        private static NLogger OncePerUser(this NLogger logger, int hash) {
            if (!Manager.CheckAndAddLogPerUser(hash)) {
                return null;
            }

            return logger;
        }

        public static NLogger OncePerUser(this NLogger logger, params object[] objects) {
            if (logger == null) {
                return null;
            }
            // When CountHash yields no value, null is returned and nothing is logged through this
            // path.
            var hash = objects.CountHash();
            if (hash != null) {
                return logger.OncePerUser(hash.Value);
            }

            return null;
        }

        /// <summary>
        /// messageCreator is called only when something is actually logged. The first occurrence is
        /// logged as a warning; later ones are logged at Debug level only when debug is true, and
        /// otherwise nothing is built or written.
        /// </summary>
        public static void WarnOncePerUserOrDebug(this NLogger log, Exception e, bool debug, Func<string> messageCreator, params object[] hashObjects) {
            var logOncePerUser = log.OncePerUser(hashObjects);
            if (logOncePerUser != null) {
                logOncePerUser.Warn(e, messageCreator());
            } else if (debug) {
                log.Debug(e, messageCreator());
            }
        }

        public static void ClearUser() {
            Manager.ClearUserHashes();
        }

        private static NLogger OncePerApp(this NLogger logger, int hash) {
            if (!Manager.CheckAndAddLogPerApp(hash)) {
                return null;
            }

            return logger;
        }

        public static NLogger OncePerApp(this NLogger logger, params object[] objects) {
            if (logger == null) {
                return null;
            }
            var hash = objects.CountHash();
            if (hash != null) {
                return logger.OncePerApp(hash.Value);
            }
            return null;
        }

        public static void WarnOncePerAppOrDebug(this NLogger log, Exception e, bool debug, Func<string> messageCreator, params object[] hashObjects) {
            var logOncePerApp = log.OncePerApp(hashObjects);
            if (logOncePerApp != null) {
                logOncePerApp.Warn(e, messageCreator());
            } else if (debug) {
                log.Debug(e, messageCreator());
            }
        }

        /// <summary>
        /// Uses the same per-app set as WarnOncePerAppOrDebug, so identical hashObjects already
        /// seen there count as seen here; the first occurrence is logged at Error level.
        /// </summary>
        public static void ErrorOncePerAppOrDebug(this NLogger log, Exception e, bool debug, Func<string> messageCreator, params object[] hashObjects) {
            var logOncePerApp = log.OncePerApp(hashObjects);
            if (logOncePerApp != null) {
                logOncePerApp.Error(e, messageCreator());
            } else if (debug) {
                log.Debug(e, messageCreator());
            }
        }

        public static void ClearApp() {
            Manager.ClearAppHashes();
        }
    }
}

/*
 * Sets up error reporting for the app. Init runs once: it stores the build config, creates the
 * logger, hooks TaskScheduler.UnobservedTaskException, creates the Backtrace client and tags it
 * with deploy and monitoring flags, then on tvOS reports a native crash left by the previous run.
 * User identity and other metadata become client attributes, and these calls do nothing while the
 * client is null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using AiUnity.Common.Log;
using AiUnity.Common.Types;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Config;
using Backtrace.Unity;
using Backtrace.Unity.Model;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Logging {

    public partial class LoggingManager : ILoggingManager {

        /// <summary>
        /// BacktraceTarget checks for this same prefix to send these events to Debug.LogException.
        /// </summary>
        public const string TaskSchedulerUnhandledException = "TaskScheduler UnhandledException";

        private NLogger log;
        private BacktraceClient backtraceClient;
        private bool initialized;
        private IBuildConfig buildConfig;

        public LoggingManager(IBuildConfig config) {
            Init(config);
        }

        private void Init(IBuildConfig config) {
            if (initialized) {
                return;
            }

            initialized = true;
            buildConfig = config;
            log = SydenorLogger.GetLogger(typeof(LoggingManager));
            // The logger is assigned just above because the handler writes through it.
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            InitClients();
            HandlePreviousCrashTvOs();
        }

        public void SetUser(string username, string userId, string email) {
            SetUserMetadata("username", username);
            SetUserMetadata("userId", userId);
            SetUserMetadata("userEmail", email);
        }

        public void SetUserMetadata(string key, string value) {
            if (backtraceClient != null) {
                // Each call adds a single attribute to the client.
                backtraceClient.SetAttributes(new Dictionary<string, string> { { key, value } });
            }
        }

        private void InitClients() {
            backtraceClient = InitializeBacktrace();
            SetUserMetadata("deploy", buildConfig.IsDeploymentBuild ? "YES" : "NO");
            SetUserMetadata("monitoring", buildConfig.IsMonitoringApp ? "YES" : "NO");
        }

        /// <summary>
        /// Registers a BacktraceTarget named Backtrace with a rule covering all loggers, levels and
        /// platforms. It then reinitializes the configuration and existing loggers so that loggers
        /// created earlier also write to the target.
        /// </summary>
        private static void ReconfigureNlogWithBacktrace(BacktraceClient client) {
            var target = new BacktraceTarget(client);
            NLogManager.Instance.Configuration.AddTarget("Backtrace", target);
            var rule = new LoggingRule("*", "*", LogLevels.Everything, target) {
                TargetPlatforms = (PlatformEnumFlagWrapper<RuntimePlatform>)"Everything"
            };
            NLogManager.Instance.Configuration.LoggingRules.Add(rule);
            NLogManager.Instance.Configuration.InitializeAll();
            NLogManager.Instance.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Flattens the aggregate so each inner exception is logged separately through the overload
        /// below.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e) {
            foreach (var inner in e.Exception.InnerExceptions) {
                TaskScheduler_UnobservedTaskException(sender, inner);
            }
        }

        private void TaskScheduler_UnobservedTaskException(object sender, Exception ex) {
            // An ObjectDisposedException whose message mentions MobileAuthenticatedStream is
            // logged only as a warning. Everything else is logged as an error with the exception
            // attached, carrying the prefix that BacktraceTarget recognizes.
            if (ex is ObjectDisposedException && ex.Message != null && ex.Message.Contains("MobileAuthenticatedStream")) {
                log.Warn(TaskSchedulerUnhandledException + ": " + ex.StrictToString());
                return;
            }

            log.Error(ex, TaskSchedulerUnhandledException + ": " + ex.StrictToString());
        }

        private void HandlePreviousCrashTvOs() {
            if (!buildConfig.IsTvOs) {
                return;
            }

            // Unity keeps native crash reports from earlier sessions. They are removed before
            // reporting, so the same crash is not reported again on the next launch.
            var report = CrashReport.lastReport;
            if (report == null) {
                return;
            }

            CrashReport.RemoveAll();
            log.Error("TVOS native crash occurred");
            if (backtraceClient != null) {
                // The native crash text travels as the error.nativetext attribute of the report.
                backtraceClient.Send(new BacktraceReport("TVOS native crash occurred", new Dictionary<string, string> {
                    ["error.nativetext"] = report.text
                }));
            }
        }
    }
}

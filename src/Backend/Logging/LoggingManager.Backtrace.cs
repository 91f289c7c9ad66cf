using Backtrace.Unity;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Logging {

    public partial class LoggingManager {

        /// <summary>
        /// The crash-report client: its reports pass BacktraceFilter, and errors of every logger
        /// reach it through the NLog Backtrace target.
        /// </summary>
        private BacktraceClient InitializeBacktrace() {
            var client = new BacktraceClient(AppConfig.BacktraceToken) {
                SkipReport = BacktraceFilter.ClientSkipReport
            };
            ReconfigureNlogWithBacktrace(client);
            return client;
        }
    }
}

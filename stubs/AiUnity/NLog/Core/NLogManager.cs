// Stand-in for AiUnity's NLogManager: one logger per name from a private NLog LogFactory, configured through Configuration.
using System.Collections.Concurrent;
using System.Linq;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.Internal;
using LogFactory = NLog.LogFactory;

namespace AiUnity.NLog.Core
{
    public class NLogManager
    {
        private readonly LogFactory factory = new LogFactory();
        private readonly ConcurrentDictionary<string, NLogger> loggers = new ConcurrentDictionary<string, NLogger>();

        private NLogManager()
        {
            Configuration = new LoggingConfiguration(this);
            // An empty configuration until InitializeAll, so NLog looks for no config file of its own.
            factory.Configuration = new global::NLog.Config.LoggingConfiguration(factory);
        }

        public static NLogManager Instance { get; } = new NLogManager();

        public LoggingConfiguration Configuration { get; }

        // Whether an Assert-level event should also throw (read by targets).
        public bool AssertException { get; set; }

        // The most a configured target asks for through IUsesStackTrace; loggers capture the stack accordingly.
        internal StackTraceUsage StackTraceUsage { get; private set; }

        public NLogger GetLogger(string name)
        {
            return loggers.GetOrAdd(name, n => new NLogger(factory.GetLogger(n)));
        }

        public void ReconfigExistingLoggers()
        {
            factory.ReconfigExistingLoggers();
        }

        internal void Apply(LoggingConfiguration configuration)
        {
            StackTraceUsage = configuration.Targets.OfType<IUsesStackTrace>()
                .Select(t => t.StackTraceUsage)
                .DefaultIfEmpty(StackTraceUsage.None)
                .Max();
            factory.Configuration = configuration.ToNLog(factory);
        }
    }
}

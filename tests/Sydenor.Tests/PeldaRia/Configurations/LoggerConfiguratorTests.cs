/*
 * Configures logging and checks that an Info message reaches the log file under the persistent
 * data path. The message is written with its level, the logger's type name and its formatted
 * arguments, while a Debug message is filtered out.
 */
using System.IO;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.PeldaRia.Configurations
{
    // With the tests that start the program, which configures the logging too.
    [Collection(ServerCollection.Name)]
    public class LoggerConfiguratorTests
    {
        [Fact]
        public void MessagesOfInfoAndAboveReachTheLogFileWithTheirArguments()
        {
            LoggerConfigurator.Configure();
            var log = SydenorLogger.GetLogger(typeof(LoggerConfiguratorTests));

            // Below the configured threshold, so it must not reach the file.
            log.Debug("debug line {0}", 1);
            log.Info("ride {0} started", 42);

            string path = Path.Combine(Application.persistentDataPath, "logs", "sydenor.log");
            string text;
            // ReadWrite sharing lets the file be read while it may still be open for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }
            Assert.Contains("INFO Sydenor.Tests.PeldaRia.Configurations.LoggerConfiguratorTests - ride 42 started", text);
            Assert.DoesNotContain("debug line", text);
        }
    }
}

/*
 * Checks that an error logged through SydenorLogger ends up among the crash reports that
 * BacktraceClient records. The report must carry the signed-in user's id, email and username as
 * attributes. The error text includes a new GUID, so the assertion finds this test's report among
 * those of other backends started in the same process.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Backtrace.Unity;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Logging;
using Sydenor.Backend.User;
using Xunit;

namespace Sydenor.Tests.Backend.Logging
{
    [Collection(ServerCollection.Name)]
    public class LoggingManagerTests
    {
        public LoggingManagerTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        [Fact]
        public async Task AnErrorLoggedReachesTheCrashReportsWithTheSignedInUser()
        {
            SimpleContainer container = TestBackend.Start();
            UserData user = await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            string error = "Test error " + Guid.NewGuid();

            SydenorLogger.GetLogger(typeof(LoggingManagerTests)).Error(error);

            // Every backend started in this process has its own client; all of them get the error.
            lock (BacktraceClient.AllReports)
            {
                // AllReports is read under its own lock because other threads add to it. The
                // predicate needs all four fields to match within a single report.
                Assert.Contains(BacktraceClient.AllReports, r => r.Message.Contains(error)
                    && r.Attributes.GetValueOrDefault("userId") == user.Id.ToString()
                    && r.Attributes.GetValueOrDefault("userEmail") == "anna.novak@example.com"
                    && r.Attributes.GetValueOrDefault("username") == user.Username);
            }
        }
    }
}

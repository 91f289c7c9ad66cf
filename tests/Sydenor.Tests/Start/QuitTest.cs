using System.Diagnostics;
using System.IO;
using Sydenor.Host;
using Xunit;

namespace Sydenor.Tests.Start
{
    public class QuitTest
    {
        [Fact]
        public void QuitEndsThePlayerWithCodeZero()
        {
            string dll = typeof(Player).Assembly.Location;
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            start.ArgumentList.Add(dll);
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(Path.Combine(TestEnvironment.Root, "quit"));
            using (Process process = Process.Start(start))
            {
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                process.StandardInput.WriteLine("quit");
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}

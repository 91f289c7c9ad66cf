/*
 * Runs the Player as a separate dotnet process and drives it through its standard input, so
 * quitting from the menu ends that process and not the shared test process. The test copies the
 * Player's build folder, writes the test server's ini into a fresh data folder, signs in through
 * typed commands and clicks exit, then expects exit code zero. A handler on a reader thread
 * collects standard output into a shared buffer, and WaitForScreen and Shows read that buffer
 * under the same lock.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Sydenor.Host;
using Xunit;

namespace Sydenor.Tests.UI.Menu
{
    [Collection(ServerCollection.Name)]
    public class ExitTests
    {
        private readonly ServerFixture server;

        /// <summary>
        /// Holds everything the process printed since WaitForScreen last cleared it. Every access
        /// locks it because OutputDataReceived appends from another thread.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();

        public ExitTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// The Player as its own process, as Application.Quit would end the shared test process. It
        /// runs from a copy of its folder without the streaming-assets ini, whose port would win
        /// over the data folder's ini that points at this test's server.
        /// </summary>
        [Fact]
        public void ExitInTheMenuEndsThePlayerWithCodeZero()
        {
            // A new folder name for each run keeps repeated runs from copying onto each other;
            // File.Copy without overwrite would throw on an existing file.
            string root = Path.Combine(TestEnvironment.Root, "exit-" + Guid.NewGuid().ToString("N"));
            string source = Path.GetDirectoryName(typeof(Player).Assembly.Location);
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(root, "bin", Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            File.Delete(Path.Combine(root, "bin", "StreamingAssets", "sydenor.ini"));
            Directory.CreateDirectory(Path.Combine(root, "data"));
            // The copied Player reads this ini through the --data argument added below.
            File.WriteAllText(Path.Combine(root, "data", "sydenor.ini"), server.Host.IniText);

            // All three streams are redirected. Input carries the commands and output carries the
            // screen dumps, while error is drained only so that a full pipe cannot stall the
            // process.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardError = true, RedirectStandardOutput = true };
            // ArgumentList passes each path as one argument, so spaces in the test root stay
            // intact.
            foreach (string argument in new[] { Path.Combine(root, "bin", "Player.dll"), "--data", Path.Combine(root, "data") })
            {
                start.ArgumentList.Add(argument);
            }
            using (Process process = Process.Start(start))
            {
                process.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                try
                {
                    WaitForScreen(process, "LoginButton");
                    // Each line is one command: type fills a named input with the rest of the
                    // line, and click presses a named view.
                    process.StandardInput.WriteLine("type NameInput anna.novak@example.com");
                    process.StandardInput.WriteLine("type PasswordInput Anna-rides-1");
                    process.StandardInput.WriteLine("click LoginButton");
                    WaitForScreen(process, "menuButton");
                    process.StandardInput.WriteLine("click menuButton");
                    WaitForScreen(process, "exitButtonView");
                    process.StandardInput.WriteLine("click exitButtonView");
                    // WaitForExit returns false after 60 seconds, which fails the test. The
                    // finally block then kills the process so that it does not outlive the test.
                    Assert.True(process.WaitForExit(60000), "the Player did not quit");
                    Assert.Equal(0, process.ExitCode);
                }
                finally
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// Asks for the screen until it shows the text, for at most a minute.
        /// </summary>
        private void WaitForScreen(Process process, string text)
        {
            var clock = Stopwatch.StartNew();
            // Clearing first means only output printed after this call counts, so text left over
            // from an earlier screen cannot end the wait.
            lock (output)
            {
                output.Clear();
            }
            // Each pass asks the Player to print its screen and sleeps 250 ms, so a late screen is
            // seen within about a quarter second; after one minute the loop gives up.
            while (!Shows(text) && clock.Elapsed < TimeSpan.FromMinutes(1))
            {
                process.StandardInput.WriteLine("screen");
                Thread.Sleep(250);
            }
            // The loop also ends on timeout, so the check is repeated here, and the failure
            // message carries the whole collected output.
            Assert.True(Shows(text), "'" + text + "' not on the screen:\n" + output);
        }

        private bool Shows(string text)
        {
            lock (output)
            {
                return output.ToString().Contains(text);
            }
        }
    }
}

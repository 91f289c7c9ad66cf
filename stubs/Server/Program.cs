// Part of the servers' stand-in: its command line, `--port N` (default 5080); each line typed on its
// standard input is what a user's phone app sends (see CompAppHubPhone.Run).
using System;
using System.Threading.Tasks;

namespace Sydenor.Server
{
    public static class Program
    {
        private const int DefaultPort = 5080;

        public static async Task<int> Main(string[] args)
        {
            int port = DefaultPort;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out int value))
                {
                    port = value;
                    i++;
                }
                else
                {
                    Console.Error.WriteLine("Usage: Server [--port N]");
                    return 2;
                }
            }

            using (ServerHost host = ServerHost.Start(port))
            {
                Console.WriteLine("Servers' stand-in listening on " + host.BaseUrl + " - press Ctrl+C to stop.");
                _ = Task.Run(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                    {
                        Console.WriteLine(host.CompApp.Run(line));
                    }
                });
                await host.WaitForShutdownAsync();
            }
            return 0;
        }
    }
}

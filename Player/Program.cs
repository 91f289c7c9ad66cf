// The Player's console: `--data DIR` sets the data folder; then frames run about 30 a second and
// each line typed on standard input is a command (see Player.Execute) run between two frames.
// The end of the input quits, as `quit` does; the exit code is the one the program quits with.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Sydenor.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataDir = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--data")
                {
                    dataDir = args[i + 1];
                }
            }

            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                commands.Add("quit");
            });
            reader.IsBackground = true;

            var player = new Player(dataDir);
            reader.Start();
            while (!Application.IsQuitting)
            {
                player.Frame();
                string command;
                if (commands.TryTake(out command, (int)(Player.FrameSeconds * 1000)))
                {
                    string output = player.Execute(command);
                    if (output.Length > 0)
                    {
                        Console.WriteLine(output.TrimEnd());
                    }
                }
            }
            player.Frame();
            FrameRunner.Stop();
            return Application.ExitCode;
        }
    }
}

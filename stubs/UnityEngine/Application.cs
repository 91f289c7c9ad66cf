// Stand-in for the Unity engine's Application: a Windows desktop player whose paths the host sets.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LowMemoryCallback();

        private static string persistentPath;

        private static string temporaryPath;

        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;

        public static bool isEditor => false;

        // A desktop player on a local network; whether a server answers is up to that server.
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string companyName { get; set; } = "Sydenor";

        public static string productName { get; set; } = "Sydenor";

        public static string version { get; set; } = "1.0.0";

        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    persistentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".sydenor", companyName, productName);
                }
                Directory.CreateDirectory(persistentPath);
                return persistentPath;
            }
            set
            {
                persistentPath = value;
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                if (temporaryPath == null)
                {
                    temporaryPath = Path.Combine(Path.GetTempPath(), companyName, productName);
                }
                Directory.CreateDirectory(temporaryPath);
                return temporaryPath;
            }
            set
            {
                temporaryPath = value;
            }
        }

        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        // The deep link the program was started with; the host sets it (or calls OpenDeepLink).
        public static string absoluteURL { get; set; } = "";

        // The last address given to OpenURL; nothing is opened.
        public static string LastOpenedUrl { get; private set; }

        public static bool IsQuitting { get; private set; }

        public static int ExitCode { get; private set; }

        public static event Action<string> deepLinkActivated;

        public static event LowMemoryCallback lowMemory;

        public static event Action quitting;

        public static void OpenURL(string url)
        {
            LastOpenedUrl = url;
            Console.Error.WriteLine("[Application] OpenURL " + url);
        }

        public static void Quit()
        {
            Quit(0);
        }

        public static void Quit(int exitCode)
        {
            if (IsQuitting)
            {
                return;
            }
            ExitCode = exitCode;
            IsQuitting = true;
            FrameRunner.SendToAll("OnApplicationQuit");
            quitting?.Invoke();
        }

        // Host side: delivers a deep link as the operating system would.
        public static void OpenDeepLink(string url)
        {
            absoluteURL = url;
            deepLinkActivated?.Invoke(url);
        }

        // Host side: the player goes to the background (true) or comes back (false), as the operating system would tell it.

        // Host side: reports low memory as the operating system would.
    }
}

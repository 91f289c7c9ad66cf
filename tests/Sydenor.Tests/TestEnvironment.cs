using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Sydenor.Tests
{
    /// <summary>
    /// Points the engine's data and streaming-assets folders at a fresh folder of this test run
    /// before any test touches the program's static configuration; the data folder ends in the
    /// company and product names, as the player's does.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string Root { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            Root = Path.Combine(Path.GetTempPath(), "sydenor-tests-" + System.Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = Path.Combine(Root, Application.companyName, Application.productName);
            Application.streamingAssetsPath = Path.Combine(Root, "StreamingAssets");
            Directory.CreateDirectory(Application.streamingAssetsPath);
        }
    }
}

using System;
using System.IO;
using Sydenor.Backend.Settings;
using Sydenor.Server;
using UnityEngine;

namespace Sydenor.Tests
{
    /// <summary>
    /// One servers' stand-in for every test of the ServerCollection, and the ini that points
    /// AppConfig at it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            Host = ServerHost.Start(0);
            UseServerIni();
        }

        public ServerHost Host { get; }

        /// <summary>
        /// Writes the server's ini (and any extra lines, which win over it) into the data folder,
        /// removes the streaming-assets ini, loads AppConfig again and points the sign-in stand-in at
        /// the server, as the Player does.
        /// </summary>
        public void UseServerIni(string extraLines = "")
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "sydenor.ini"), Host.IniText + extraLines + "\n");
            File.Delete(Path.Combine(Application.streamingAssetsPath, "sydenor.ini"));
            AppConfig.Clear();
            AppConfig.Load();
            Firebase.FirebaseApp.ServiceUrl = new Uri(Host.BaseUrl);
        }

        public void Dispose()
        {
            Host.Dispose();
        }
    }
}

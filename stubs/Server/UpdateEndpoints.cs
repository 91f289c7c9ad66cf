// Part of the servers' stand-in: the app's installer file on the CDN, under /cdn/update/.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Sydenor.Server
{
    /// <summary>
    /// Updater/AppVersionManager.cs downloads the installer from the "install_url" of its platform's
    /// entry in app-versions.json (CdnEndpoints); once the port is bound, each entry without one
    /// points at the installer here.
    /// </summary>
    public static class UpdateEndpoints
    {
        private const int InstallerSize = 64 * 1024;
        private const int InstallerChunk = 4 * 1024;
        private const int InstallerChunkDelayMs = 25;

        public static void Map(WebApplication app, DataStore data)
        {
            app.Lifetime.ApplicationStarted.Register(() =>
            {
                string url = app.Urls.First().TrimEnd('/') + "/cdn/update/SydenorInstaller.exe";
                lock (data.Sync)
                {
                    foreach (var entry in data.AppVersions)
                    {
                        if (entry.Value is JsonObject version && version["install_url"] == null)
                        {
                            version["install_url"] = url;
                        }
                    }
                }
            });

            // The installer: InstallerSize bytes sent a chunk at a time, so that its progress shows.
            app.MapGet("/cdn/update/SydenorInstaller.exe", async (HttpContext context) =>
            {
                var bytes = new byte[InstallerSize];
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength = InstallerSize;
                for (int sent = 0; sent < InstallerSize; sent += InstallerChunk)
                {
                    await context.Response.Body.WriteAsync(bytes.AsMemory(sent, InstallerChunk), context.RequestAborted);
                    await context.Response.Body.FlushAsync(context.RequestAborted);
                    await Task.Delay(InstallerChunkDelayMs, context.RequestAborted);
                }
            });
        }
    }
}

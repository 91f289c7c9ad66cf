// Part of the servers' stand-in: starts and stops it on a port of 127.0.0.1.
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Sydenor.Server
{
    /// <summary>
    /// One running server with fresh data from the seed file. The program's URLs all point at it
    /// (see IniText): the REST API and the API gateway share the root (their clients use paths
    /// that start with '/', and the avatar parts list replaces the gateway URL's path), the CDN is
    /// under /cdn/, the web site and its GraphQL under /com/. The sign-in service stand-in
    /// (stubs/Firebase) reaches its accounts under /firebase/ from the root: its setting
    /// Firebase.FirebaseApp.ServiceUrl is this BaseUrl (the ini's ApiGatewayUrl). The recommendation
    /// service stand-in (stubs/Recombee) asks under /recombee/, and the server time (SntpServer)
    /// answers on the same port number over UDP. The translation server is under /translations/.
    /// </summary>
    public sealed class ServerHost : IDisposable
    {
        private readonly WebApplication app;
        private readonly SntpServer sntp;

        private ServerHost(WebApplication app, DataStore data)
        {
            this.app = app;
            Data = data;
            var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>();
            Port = new Uri(addresses.Addresses.First()).Port;
            sntp = new SntpServer(Port);
            CompApp = app.Services.GetRequiredService<CompAppHubPhone>();
        }

        public int Port { get; }

        /// <summary>
        /// http://127.0.0.1:PORT/ - ends in '/'.
        /// </summary>
        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public DataStore Data { get; }

        /// <summary>
        /// The companion app's side of the hub at /hub.
        /// </summary>
        public CompAppHubPhone CompApp { get; }

        /// <summary>
        /// The ini lines that point every server URL of AppConfig at this server.
        /// </summary>
        public string IniText
        {
            get { return IniFor(Port); }
        }

        /// <summary>
        /// Port 0 picks a free port.
        /// </summary>
        public static ServerHost Start(int port)
        {
            DataStore data = DataStore.Load(DataStore.SeedPath);

            // The empty builder reads no settings files and logs nothing, so a test can start many
            // servers without file watchers.
            WebApplicationBuilder builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrelCore();
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
            builder.Services.AddRouting();
            CompAppHubEndpoints.AddServices(builder.Services);

            WebApplication app = builder.Build();
            CommonEndpoints.UseSingleSlashes(app);
            app.UseRouting();
            var tokens = new TokenIssuer(data);
            SignInEndpoints.Map(app, data, tokens);
            UserEndpoints.Map(app, data, tokens);
            SubscriptionEndpoints.Map(app, data, tokens);
            CdnEndpoints.Map(app, data);
            GatewayEndpoints.Map(app, data);
            GraphQLEndpoints.Map(app, data);
            WorkoutEndpoints.Map(app, data, tokens);
            TrainingPeaksEndpoints.Map(app, data, tokens);
            CareerEndpoints.Map(app, data, tokens);
            AvatarEndpoints.Map(app, data, tokens);
            MultiplayerServer multiplayer = MultiplayerEndpoints.Map(app, data, tokens);
            RouteEndpoints.Map(app, data, tokens, multiplayer);
            EventEndpoints.Map(app, data, tokens, multiplayer);
            ArEndpoints.Map(app, data, tokens);
            ChallengeEndpoints.Map(app, data, tokens);
            RecombeeEndpoints.Map(app, data);
            ActivityEndpoints.Map(app, data, tokens);
            AnalyticsEndpoints.Map(app, data);
            CompAppHubEndpoints.Map(app, tokens);
            CommonEndpoints.Map(app);
            UpdateEndpoints.Map(app, data);
            BrazeEndpoints.Map(app, data);
            TranslationEndpoints.Map(app);

            app.StartAsync().GetAwaiter().GetResult();
            return new ServerHost(app, data);
        }

        public static string IniFor(int port)
        {
            string root = "http://127.0.0.1:" + port + "/";
            return "ApiUrl = " + root + "\n"
                + "ApiGatewayUrl = " + root + "\n"
                + "CdnUrl = " + root + "cdn/\n"
                + "MyWeb = " + root + "web/\n"
                + "SydenorComUrl = " + root + "com/\n"
                + "GaUrl = " + root + "ga/collect?measurement_id=stand-in&api_secret=stand-in\n"
                + "TranslationDataUrl = " + root + "translations/\n"
                + "AppControlCompAppHubUrl = " + root + "hub\n";
        }

        public Task WaitForShutdownAsync()
        {
            return app.WaitForShutdownAsync();
        }

        public async Task StopAsync()
        {
            sntp.Dispose();
            await app.StopAsync();
            await app.DisposeAsync();
        }

        public void Dispose()
        {
            StopAsync().GetAwaiter().GetResult();
        }
    }
}

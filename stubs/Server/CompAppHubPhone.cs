// Part of the servers' stand-in: the companion app's (the phone's) side of the hub, which a test
// drives through ServerHost.CompApp.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;

namespace Sydenor.Server
{
    /// <summary>
    /// Keeps each user's open connections and what the app sent (method name and JSON text, in
    /// order), and sends to the user's connections what the phone would: CompAppConnectionInfo,
    /// CompAppConnectionState and CompAppAction.
    /// </summary>
    public class CompAppHubPhone
    {
        private readonly object sync = new object();
        private readonly IHubContext<CompAppHub> hub;
        private readonly Dictionary<string, (int UserId, HubCallerContext Context)> connections =
            new Dictionary<string, (int, HubCallerContext)>();
        private readonly List<(int UserId, string Method, string Data)> received = new List<(int, string, string)>();

        public CompAppHubPhone(IHubContext<CompAppHub> hub)
        {
            this.hub = hub;
        }

        public bool IsConnected(int userId)
        {
            lock (sync)
            {
                return connections.Values.Any(c => c.UserId == userId);
            }
        }

        /// <summary>
        /// What the app sent under a method (Handshake, StateUpdate, RideData), oldest first.
        /// </summary>
        public List<string> Received(int userId, string method)
        {
            lock (sync)
            {
                return received.Where(r => r.UserId == userId && r.Method == method).Select(r => r.Data).ToList();
            }
        }

        public string LastState(int userId)
        {
            return Received(userId, "StateUpdate").LastOrDefault();
        }

        public Task SendConnectionInfo(int userId, string deviceName, string version, int protocol)
        {
            return hub.Clients.Clients(ConnectionsOf(userId)).SendAsync("CompAppConnectionInfo", deviceName, version, protocol);
        }

        /// <summary>
        /// "Connected", "Disconnected" or "NotRegistered".
        /// </summary>
        public Task SendConnectionState(int userId, string state)
        {
            return hub.Clients.Clients(ConnectionsOf(userId)).SendAsync("CompAppConnectionState", state);
        }

        public Task SendAction(int userId, string action, string json)
        {
            return hub.Clients.Clients(ConnectionsOf(userId)).SendAsync("CompAppAction", action, json);
        }

        /// <summary>
        /// Drops every connection as a restarting hub does, the transport cut with no close message;
        /// clients may connect again at once.
        /// </summary>
        public void Restart()
        {
            List<HubCallerContext> open;
            lock (sync)
            {
                open = connections.Values.Select(c => c.Context).ToList();
                connections.Clear();
            }
            open.ForEach(c => c.GetHttpContext().Abort());
        }

        internal void Connected(int userId, HubCallerContext context)
        {
            lock (sync)
            {
                connections[context.ConnectionId] = (userId, context);
            }
        }

        internal void Disconnected(string connectionId)
        {
            lock (sync)
            {
                connections.Remove(connectionId);
            }
        }

        internal void Received(int userId, string method, string data)
        {
            lock (sync)
            {
                received.Add((userId, method, data));
            }
        }

        private List<string> ConnectionsOf(int userId)
        {
            lock (sync)
            {
                return connections.Where(c => c.Value.UserId == userId).Select(c => c.Key).ToList();
            }
        }
    }
}

// Part of the servers' stand-in: the companion app's (the phone's) side of the hub, which a test
// drives through ServerHost.CompApp and a person through lines on the stand-in's standard input.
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
        /// A line typed for the phone app of the user of that id: "USER info VERSION PROTOCOL
        /// DEVICE NAME", "USER state Connected|Disconnected|NotRegistered" or "USER action NAME
        /// [JSON]". Returns what became of it.
        /// </summary>
        public string Run(string line)
        {
            string[] words = line.Trim().Split(' ');
            if (words.Length >= 3 && int.TryParse(words[0], out int userId))
            {
                Task sent = words[1] == "info" && words.Length >= 5 && int.TryParse(words[3], out int protocol)
                    ? SendConnectionInfo(userId, string.Join(" ", words.Skip(4)), words[2], protocol)
                    : words[1] == "state" ? SendConnectionState(userId, words[2])
                    : words[1] == "action" ? SendAction(userId, words[2], words.Length > 3 ? string.Join(" ", words.Skip(3)) : null)
                    : null;
                if (sent != null)
                {
                    sent.Wait();
                    return IsConnected(userId) ? "sent" : "user " + userId + " has no open connection";
                }
            }
            return "USER info VERSION PROTOCOL DEVICE NAME | USER state STATE | USER action NAME [JSON]";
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

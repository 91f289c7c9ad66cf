// Part of the servers' stand-in: the multiplayer server, LiteNetLib over UDP on 127.0.0.1; its
// protocol is the one documented at the top of src/Backend/Network/NetworkController.cs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;

namespace Sydenor.Server
{
    /// <summary>
    /// Accepts riders and watchers into rooms (an event's, else a route's), relays each rider's
    /// latest runtime data to the room's others every tick, passes on status changes and keeps
    /// the split results of races until the room empties. Everything runs on its own thread.
    /// </summary>
    public sealed class MultiplayerServer : IDisposable
    {
        private const string Key = "SydenorMP";
        private const ushort ProtocolVersion = 1;
        private const byte RefusedOldClient = 4;
        private const byte RefusedRiderAlreadyConnected = 5;
        private const byte Finished = 3;
        private const int HighRatePacketCount = 5;
        private const int RecordSize = 18;
        private static readonly TimeSpan Tick = TimeSpan.FromMilliseconds(100);

        private readonly NetManager manager;
        private readonly Thread thread;
        private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        private readonly Dictionary<NetPeer, Client> clients = new Dictionary<NetPeer, Client>();
        // The riders in rooms, also read from the threads of the HTTP handlers.
        private readonly ConcurrentDictionary<Client, byte> riders = new ConcurrentDictionary<Client, byte>();
        private volatile bool stopped;
        private long ticks;

        public MultiplayerServer()
        {
            var listener = new EventBasedNetListener();
            listener.ConnectionRequestEvent += OnConnectionRequest;
            listener.PeerConnectedEvent += OnPeerConnected;
            listener.PeerDisconnectedEvent += (peer, info) => Remove(peer);
            listener.NetworkReceiveEvent += OnReceive;
            manager = new NetManager(listener) { IPv6Enabled = false };
            manager.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, 0);
            thread = new Thread(Run) { IsBackground = true, Name = "Multiplayer stand-in" };
            thread.Start();
        }

        /// <summary>
        /// "127.0.0.1:PORT", as MultiplayerServerInfo.connectionString names it.
        /// </summary>
        public string ConnectionString
        {
            get { return "127.0.0.1:" + manager.LocalPort; }
        }

        /// <summary>
        /// The riders on the route now, in its own room and in its events' rooms.
        /// </summary>
        public int RidersOn(int routeId)
        {
            return riders.Keys.Count(c => c.RouteId == routeId);
        }

        /// <summary>
        /// The user ids of the riders in the event's room now.
        /// </summary>
        public List<int> RidersIn(int eventId)
        {
            return riders.Keys.Where(c => c.EventId == eventId).Select(c => c.UserId).ToList();
        }

        public void Dispose()
        {
            stopped = true;
            thread.Join();
            manager.Stop();
        }

        private void Run()
        {
            DateTime nextTick = DateTime.UtcNow;
            while (!stopped)
            {
                manager.PollEvents();
                if (DateTime.UtcNow >= nextTick)
                {
                    nextTick = DateTime.UtcNow + Tick;
                    ticks++;
                    foreach (Client client in clients.Values.ToList())
                    {
                        SendRuntimeData(client);
                    }
                }
                Thread.Sleep(5);
            }
        }

        private void OnConnectionRequest(ConnectionRequest request)
        {
            NetDataReader data = request.Data;
            if (!data.TryGetString(out string key) || key != Key)
            {
                request.Reject();
                return;
            }
            if (data.GetUShort() != ProtocolVersion)
            {
                request.Reject(new[] { RefusedOldClient });
                return;
            }
            data.GetString();
            var client = new Client { Watch = data.GetBool() };
            int routeId = client.RouteId = data.GetInt();
            int eventId = client.EventId = data.GetInt();
            client.RoomKey = eventId > 0 ? "event " + eventId : "route " + routeId;
            if (!client.Watch)
            {
                client.RiderInfo = data.GetRemainingBytes();
                client.UserId = BitConverter.ToInt32(client.RiderInfo, 0);
            }
            foreach (Client older in clients.Values.Where(c => !client.Watch && !c.Watch && c.UserId == client.UserId).ToList())
            {
                manager.DisconnectPeer(older.Peer, new[] { RefusedRiderAlreadyConnected });
                Remove(older.Peer);
            }
            client.Peer = request.Accept();
            clients[client.Peer] = client;
        }

        private void OnPeerConnected(NetPeer peer)
        {
            if (!clients.TryGetValue(peer, out Client client))
            {
                return;
            }
            if (!rooms.TryGetValue(client.RoomKey, out Room room))
            {
                room = rooms[client.RoomKey] = new Room();
            }
            client.Room = room;
            client.NetId = client.Watch ? (ushort)0 : ++room.LastNetId;
            Send(client, w =>
            {
                w.Put(client.NetId);
                w.Put((byte)0);
            }, 10);
            foreach (Client other in room.Riders)
            {
                Announce(other, client);
            }
            if (client.Watch)
            {
                room.Watchers.Add(client);
                return;
            }
            foreach (Client other in room.Members(client))
            {
                Announce(client, other);
            }
            room.Riders.Add(client);
            riders.TryAdd(client, 0);
        }

        private void Announce(Client rider, Client to)
        {
            Send(to, w =>
            {
                w.Put(rider.NetId);
                w.Put(rider.RiderInfo);
            }, 11);
            SendStatus(rider, to);
        }

        private void Remove(NetPeer peer)
        {
            if (!clients.Remove(peer, out Client client) || client.Room == null)
            {
                return;
            }
            client.Room.Watchers.Remove(client);
            if (client.Room.Riders.Remove(client))
            {
                riders.TryRemove(client, out _);
                foreach (Client other in client.Room.Members(client))
                {
                    Send(other, w => w.Put(client.NetId), 12);
                }
            }
            // A room and its split results last while somebody is in it.
            if (!client.Room.Members(null).Any())
            {
                rooms.Remove(client.RoomKey);
            }
        }

        private void OnReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod deliveryMethod)
        {
            if (clients.TryGetValue(peer, out Client client) && client.Room != null && reader.TryGetByte(out byte type))
            {
                if (type == 1 && !client.Watch)
                {
                    OnRuntimeData(client, reader);
                }
                else if (type == 2)
                {
                    short split = reader.GetShort();
                    int userId = reader.GetInt();
                    // A time sent again keeps the first; the room gets the results either way.
                    client.Room.SplitResults(split).TryAdd(userId, reader.GetUInt());
                    foreach (Client member in client.Room.Members(null))
                    {
                        SendSplitResults(member, split);
                    }
                }
                else if (type == 3)
                {
                    SendSplitResults(client, reader.GetShort());
                }
            }
            reader.Recycle();
        }

        private void OnRuntimeData(Client client, NetDataReader reader)
        {
            reader.GetInt();
            byte status = reader.GetByte();
            client.Power = reader.GetFloat();
            client.Cadence = reader.GetFloat();
            client.Distance = reader.GetFloat();
            client.Speed = reader.GetFloat();
            client.Time = reader.GetUInt();
            client.HasData = true;
            if (status != client.Status)
            {
                client.Status = status;
                foreach (Client other in client.Room.Members(client))
                {
                    SendStatus(client, other);
                }
            }
            if (status == Finished && !client.FinishConfirmed)
            {
                client.FinishConfirmed = true;
                Send(client, w => { }, 16);
            }
        }

        private void SendStatus(Client rider, Client to)
        {
            Send(to, w =>
            {
                w.Put(rider.NetId);
                w.Put(rider.Status);
                w.Put(rider.Time);
            }, 14);
        }

        private void SendSplitResults(Client to, short split)
        {
            List<KeyValuePair<int, uint>> results = to.Room.SplitResults(split).OrderBy(r => r.Value).ToList();
            Send(to, w =>
            {
                w.Put(split);
                w.Put((ushort)results.Count);
                foreach (KeyValuePair<int, uint> result in results)
                {
                    w.Put(result.Key);
                    w.Put(result.Value);
                }
            }, 15);
        }

        /// <summary>
        /// The other riders nearest to this client first: the first HighRatePacketCount packets
        /// every tick, the rest one packet a tick in turn.
        /// </summary>
        private void SendRuntimeData(Client client)
        {
            if (client.Room == null)
            {
                return;
            }
            int perPacket = Math.Min(byte.MaxValue, (client.Peer.Mtu - 1 - 2) / RecordSize);
            List<Client[]> packets = client.Room.Riders
                .Where(r => r != client && r.HasData)
                .OrderBy(r => client.Watch ? -r.Distance : Math.Abs(r.Distance - client.Distance))
                .Chunk(perPacket)
                .ToList();
            int lowRatePackets = packets.Count - HighRatePacketCount;
            for (int i = 0; i < packets.Count; i++)
            {
                if (i < HighRatePacketCount || (i - HighRatePacketCount) == ticks % lowRatePackets)
                {
                    NetDataWriter writer = new NetDataWriter();
                    writer.Put((byte)13);
                    writer.Put((byte)packets[i].Length);
                    foreach (Client rider in packets[i])
                    {
                        writer.Put(rider.NetId);
                        writer.Put(rider.Power);
                        writer.Put(rider.Cadence);
                        writer.Put(rider.Distance);
                        writer.Put(rider.Speed);
                    }
                    client.Peer.Send(writer, DeliveryMethod.Unreliable);
                }
            }
        }

        private static void Send(Client to, Action<NetDataWriter> write, byte type)
        {
            var writer = new NetDataWriter();
            writer.Put(type);
            write(writer);
            to.Peer.Send(writer, DeliveryMethod.ReliableOrdered);
        }

        private sealed class Client
        {
            public NetPeer Peer;
            public string RoomKey;
            public Room Room;
            public bool Watch;
            public int UserId;
            public int RouteId;
            public int EventId;
            public byte[] RiderInfo;
            public ushort NetId;
            public byte Status;
            public bool HasData;
            public bool FinishConfirmed;
            public float Power;
            public float Cadence;
            public float Distance;
            public float Speed;
            public uint Time;
        }

        private sealed class Room
        {
            public readonly List<Client> Riders = new List<Client>();
            public readonly List<Client> Watchers = new List<Client>();
            public ushort LastNetId;
            private readonly Dictionary<short, Dictionary<int, uint>> splitResults = new Dictionary<short, Dictionary<int, uint>>();

            /// <summary>
            /// Riders and watchers but the given client.
            /// </summary>
            public IEnumerable<Client> Members(Client except)
            {
                return Riders.Concat(Watchers).Where(c => c != except).ToList();
            }

            /// <summary>
            /// The first time of each user at this split.
            /// </summary>
            public Dictionary<int, uint> SplitResults(short split)
            {
                if (!splitResults.TryGetValue(split, out Dictionary<int, uint> results))
                {
                    results = splitResults[split] = new Dictionary<int, uint>();
                }
                return results;
            }
        }
    }
}

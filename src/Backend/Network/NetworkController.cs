using System;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using LiteNetLib;
using LiteNetLib.Utils;
using MPCommon;
using MPCommon.ClientCommand;
using MPCommon.Messages;
using MPCommon.ServerCommand;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Network.Monitoring;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Network
{
    /*
     * MULTIPLAYER WIRE PROTOCOL (LiteNetLib 2.x over UDP; types in src/MPCommon)
     *
     * The server listens on the UDP "host:port" that MultiplayerServerInfo.ConnectionString names.
     * Every value is written with LiteNetLib's NetDataWriter.Put (little-endian numbers; a string
     * is Put(string): ushort byte count + 1, then UTF-8; the empty string is sent for none).
     *
     * Rooms: riders with the same EventId (> 0) share a room; riders with EventId 0 share the room
     * of their RouteId. Each rider gets a room-unique ushort NetId (1, 2, ...). A watcher joins a
     * room without a rider: it is sent everything a rider is sent and sends only requests.
     *
     * CONNECT: the client calls NetManager.Connect(host, port, data) with ConnectCommand as data:
     *   string key "SydenorMP", ushort protocolVersion (1), string clientAppId ("platform//version"),
     *   bool watch, int routeId, int eventId, then RiderInfo unless watch.
     * RiderInfo: int userId, string username, string firstname, string lastname, bool isRace,
     *   byte gender (0 male, 1 female), byte r,g,b colour, byte r,g,b skin colour, ushort jerseyId,
     *   ushort bikeId, float weight, float ftp, string avatarUrl, string countryCode, string team,
     *   byte careerLevelIndex (0xFF none).
     * The server either Accept()s, or Reject(data) with a RefuseCommand: one byte ClientState
     *   (4 ServerRefusedOldClient, 5 ServerRefusedRiderAlreadyConnected, 6 Banned). The same byte
     *   as disconnect data when it drops a connected rider (e.g. a second connection of the same
     *   user id makes the server drop the older one with 5). A refused client does not reconnect;
     *   a client that lost the connection otherwise reconnects every 2 seconds.
     *
     * After accepting, the server sends (ReliableOrdered, channel 0) in this order:
     *   Welcome, then one RiderConnected for every other rider already in the room;
     *   later, RiderConnected / RiderDisconnected to the room's others when a rider joins or leaves.
     *
     * Every message starts with a byte MessageType:
     * client -> server
     *   1 RuntimeData (Sequenced): RiderRuntimeData = int userId, byte status (0 Prepared,
     *       1 Running, 2 Paused, 3 Finished), float power (W), float cadence (rpm, may be NaN),
     *       float distance (m on the route), float speed (m/s), uint time (race time in ms, 0
     *       outside events). Sent about 10 times a second.
     *   2 SplitResult (ReliableOrdered): short splitIndex, int userId, uint time (ms). Sent when a
     *       racer passes a split; resent after a reconnect, so the server keeps the first result
     *       of each (userId, splitIndex).
     *   3 RequestSplitResults (ReliableOrdered): short splitIndex.
     * server -> client
     *  10 Welcome: ushort netId of this client (0 for a watcher), byte connectionLimitation (0 None).
     *  11 RiderConnected: ushort netId, RiderInfo.
     *  12 RiderDisconnected: ushort netId.
     *  13 RidersRuntimeData (Unreliable): byte count, then count records of 18 bytes:
     *       ushort netId, float power, float cadence, float distance, float speed.
     *       The server relays every tick (100 ms) the latest data of the room's other riders, as
     *       many records a packet as fit in the client's MTU ((mtu - 1 - 2) / 18; see
     *       NetworkRuntimeDataUpdatePeriod), the nearest HighRatePacketCount packets' riders every
     *       tick and the rest spread over LowRatePeriod ticks.
     *  14 RiderStatus (ReliableOrdered): ushort netId, byte status, uint time (ms); sent to the
     *       room's others when a rider's status changes (and once after its RiderConnected).
     *  15 SplitResults (ReliableOrdered): short splitIndex, ushort count, count x (int userId,
     *       uint time ms), fastest first. Sent to the whole room when a new result of that split
     *       arrives, and to a client that asked with RequestSplitResults.
     *  16 FinishConfirmed (ReliableOrdered, no body): sent to a rider once, when its RuntimeData
     *       first carries status Finished.
     */

    /// <summary>
    /// The multiplayer client: connects to the server of the setting over LiteNetLib, keeps the
    /// connection (reconnecting after network drops), measures it, and hands each message to the
    /// derived controller. Everything runs in Update, on the caller's thread.
    /// </summary>
    public abstract class NetworkController : EventAggregatorSubscriber, IHandle<NetworkStatusChangedMessage>
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(NetworkController));

        private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(2);

        protected readonly NetworkControllerSetting setting;

        private readonly EventBasedNetListener listener;
        private readonly NetManager client;
        private readonly NetDataWriter writer = new NetDataWriter();
        private readonly MpSessionMonitor sessionMonitor;

        private NetPeer server;
        private ClientState state = ClientState.Disconnected;
        private bool started;
        private bool ended;
        private TimeSpan nextReconnectTime;

        public event Action<ClientState> ClientConnectionStateChanged;

        protected NetworkController(NetworkControllerSetting setting, IEventAggregator messenger)
            : base(messenger, true)
        {
            this.setting = setting ?? throw new ArgumentNullException(nameof(setting));
            sessionMonitor = new MpSessionMonitor();

            listener = new EventBasedNetListener();
            listener.PeerConnectedEvent += OnPeerConnected;
            listener.PeerDisconnectedEvent += OnPeerDisconnected;
            listener.NetworkReceiveEvent += OnNetworkReceive;
            listener.NetworkLatencyUpdateEvent += OnNetworkLatencyUpdate;
            client = new NetManager(listener);
        }

        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugNetworkController;

        /// <summary>
        /// Latest round-trip latency reported by LiteNetLib, in milliseconds.
        /// </summary>
        public int ClientLatency { get; private set; }

        /// <summary>
        /// When the connection was lost (or the first connect failed); kept while reconnecting.
        /// </summary>
        public DateTime LastNetworkDisconnectTimestamp { get; private set; } = DateTime.UtcNow;

        public IMpSessionMonitor MpSessionMonitor => sessionMonitor;

        /// <summary>
        /// True once the server has answered (its Welcome arrived); stays true afterwards.
        /// </summary>
        public bool DataReceived { get; private set; }

        protected bool Connected => state == ClientState.Connected && server != null;

        protected int ServerMtu => server?.Mtu ?? NetConstants.InitialMtu;

        /// <summary>
        /// Call every frame: connects the first time, delivers the received messages, reconnects
        /// when due and lets the derived controller send.
        /// </summary>
        public void Update()
        {
            if (ended)
            {
                return;
            }

            if (!started)
            {
                started = true;
                client.Start();
                Connect();
            }

            client.PollEvents();

            if (state == ClientState.DisconnectedByNetwork && server == null && Clock.Now >= nextReconnectTime)
            {
                Connect();
            }

            OnUpdate();
        }

        /// <summary>
        /// Disconnects and stops the client for good; no event is raised afterwards.
        /// </summary>
        public void EndClient()
        {
            if (ended)
            {
                return;
            }

            ended = true;
            state = ClientState.Disconnected;
            server = null;
            client.DisconnectAll();
            client.Stop();
            Dispose();
        }

        void IHandle<NetworkStatusChangedMessage>.Handle(NetworkStatusChangedMessage message)
        {
            // The network is back: reconnect on the next Update instead of waiting for the delay.
            if (message.Status.IsNetworkConnected && state == ClientState.DisconnectedByNetwork)
            {
                nextReconnectTime = Clock.Now;
            }
        }

        protected abstract ConnectCommand CreateConnectCommand();

        /// <summary>
        /// A message other than Welcome; the reader is positioned after the type byte.
        /// </summary>
        protected abstract void HandleMessage(MessageType type, NetDataReader reader);

        protected virtual void OnWelcome(WelcomeCommand welcome)
        {
        }

        /// <summary>
        /// The connection to the server is gone (dropped, refused or closed).
        /// </summary>
        protected virtual void OnConnectionLost()
        {
        }

        protected virtual void OnUpdate()
        {
        }

        /// <summary>
        /// Sends one message to the server; false (and nothing sent) while not connected.
        /// </summary>
        protected bool Send(Action<NetDataWriter> write, DeliveryMethod deliveryMethod)
        {
            if (!Connected)
            {
                return false;
            }

            writer.Reset();
            write(writer);
            server.Send(writer, deliveryMethod);
            return true;
        }

        private void Connect()
        {
            if (!TryParseEndPoint(setting.MpEndPointUrl, out var host, out var port))
            {
                log.Error($"Multiplayer endpoint is not valid: '{setting.MpEndPointUrl}'");
                ended = true;
                return;
            }

            var command = CreateConnectCommand();
            var connectData = new NetDataWriter();
            command.Write(connectData);

            log.Info($"Connecting to multiplayer server {host}:{port} (route {command.RouteId}, event {command.EventId}, " +
                $"watch {command.Watch}, limitation {setting.ConnectionLimitation})");
            if (state != ClientState.DisconnectedByNetwork)
            {
                ChangeState(ClientState.Connecting);
            }

            server = client.Connect(host, port, connectData);
            if (server == null)
            {
                OnLost(ClientState.DisconnectedByNetwork);
            }
        }

        private void OnPeerConnected(NetPeer peer)
        {
            if (peer != server)
            {
                return;
            }

            sessionMonitor.OnConnect();
            ChangeState(ClientState.Connected);
        }

        private void OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo)
        {
            if (ended || (server != null && peer != server))
            {
                return;
            }

            sessionMonitor.OnDisconnect(disconnectInfo);
            if (Debug)
            {
                log.Debug($"Multiplayer disconnected: {disconnectInfo.Reason}");
            }

            var newState = ClientState.DisconnectedByNetwork;
            if ((disconnectInfo.Reason == DisconnectReason.ConnectionRejected ||
                 disconnectInfo.Reason == DisconnectReason.RemoteConnectionClose) &&
                disconnectInfo.AdditionalData != null && disconnectInfo.AdditionalData.AvailableBytes > 0)
            {
                var refusal = RefuseCommand.Read(disconnectInfo.AdditionalData).Reason;
                if (refusal == ClientState.ServerRefusedOldClient ||
                    refusal == ClientState.ServerRefusedRiderAlreadyConnected ||
                    refusal == ClientState.Banned)
                {
                    newState = refusal;
                }
            }

            OnLost(newState);
        }

        private void OnLost(ClientState newState)
        {
            server = null;
            if (state != ClientState.DisconnectedByNetwork && newState == ClientState.DisconnectedByNetwork)
            {
                LastNetworkDisconnectTimestamp = DateTime.UtcNow;
            }

            nextReconnectTime = Clock.Now + ReconnectDelay;
            OnConnectionLost();
            ChangeState(newState);
        }

        private void OnNetworkReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod deliveryMethod)
        {
            try
            {
                if (peer != server || !reader.TryGetByte(out var typeByte))
                {
                    return;
                }

                var type = (MessageType)typeByte;
                if (type == MessageType.Welcome)
                {
                    DataReceived = true;
                    OnWelcome(WelcomeCommand.Read(reader));
                }
                else
                {
                    HandleMessage(type, reader);
                }
            }
            catch (Exception e)
            {
                log.Warn(e, "Multiplayer message can not be read");
            }
            finally
            {
                reader.Recycle();
            }
        }

        private void OnNetworkLatencyUpdate(NetPeer peer, int latency)
        {
            ClientLatency = latency;
            sessionMonitor.OnLatency(latency);
        }

        /// <summary>
        /// Every DisconnectedByNetwork is raised, also while it lasts, so that listeners can tell
        /// how long the connection has been gone.
        /// </summary>
        private void ChangeState(ClientState newState)
        {
            if (newState == state && newState != ClientState.DisconnectedByNetwork)
            {
                return;
            }

            state = newState;
            ClientConnectionStateChanged?.Invoke(newState);
        }

        /// <summary>
        /// Accepts "host:port" and "udp://host:port".
        /// </summary>
        private static bool TryParseEndPoint(string endPoint, out string host, out int port)
        {
            host = null;
            port = 0;
            if (string.IsNullOrEmpty(endPoint))
            {
                return false;
            }

            if (endPoint.Contains("://"))
            {
                if (!Uri.TryCreate(endPoint, UriKind.Absolute, out var uri) || uri.Port <= 0)
                {
                    return false;
                }

                host = uri.Host;
                port = uri.Port;
                return true;
            }

            int colon = endPoint.LastIndexOf(':');
            if (colon <= 0 || !int.TryParse(endPoint.Substring(colon + 1), out port) || port <= 0)
            {
                return false;
            }

            host = endPoint.Substring(0, colon).Trim('[', ']');
            return true;
        }
    }
}

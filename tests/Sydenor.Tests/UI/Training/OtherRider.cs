/*
 * Joins the multiplayer server as a second rider. It asks the test server over HTTP for the
 * address of the event's room, or the route's room when no event is given, and then connects with
 * LiteNetLib, passing a ConnectCommand as the connection data. From then on a timer polls network
 * events and sends runtime data every 100 ms, built from the current Distance and Speed. PassSplit
 * sends a split time once and reliably. Dispose stops the timer and then the client.
 */
using System;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;
using MPCommon.ClientCommand;
using MPCommon.Messages;
using Sydenor.Tests.Start;

namespace Sydenor.Tests.UI.Training
{
    /// <summary>
    /// Anna on the multiplayer stand-in: connects to the room of the route or event and sends
    /// her runtime data.
    /// </summary>
    internal sealed class OtherRider : IDisposable
    {
        private readonly NetManager client = new NetManager(new EventBasedNetListener());
        private readonly NetDataWriter writer = new NetDataWriter();
        private readonly NetPeer peer;
        private readonly Timer timer;

        public OtherRider(ServerFixture server, int routeId, int eventId)
        {
            // An eventId above zero selects the event's room; otherwise the route's room is used.
            // The call blocks until the answer arrives.
            string info = new HttpClient().GetStringAsync(server.Host.BaseUrl + "/multiplayer/server?" + (eventId > 0 ? "eventId=" + eventId : "routeId=" + routeId)).Result;
            // The connection string has the form host:port; the second part is parsed as the port.
            string[] address = ((string)JsonNode.Parse(info)["connectionString"]).Split(':');
            var rider = new RiderInfo { Id = 1, Username = "anna.novak", Firstname = "Anna", Lastname = "Novak", IsRace = eventId > 0, Gender = RiderGender.Female, Weight = 62, Ftp = 210, CountryCode = "cz", CareerLevelIndex = 0xFF };
            // The connect command is written into the shared writer; Send resets that same writer
            // before each use.
            new ConnectCommand { ClientAppId = "WindowsPlayer//1.0.0", RouteId = routeId, EventId = eventId, RiderInfo = rider }.Write(writer);
            client.Start();
            peer = client.Connect(address[0], int.Parse(address[1]), writer);
            // The first tick runs immediately and then every 100 ms on a thread-pool thread.
            timer = new Timer(_ => Send(), null, 0, 100);
        }

        /// <summary>
        /// Read on each tick, so a change made by a test goes out with the next packet.
        /// </summary>
        public float Distance { get; set; } = 100;

        public float Speed { get; set; } = 9;

        private void Send()
        {
            // LiteNetLib raises its listener events only while they are polled, so each tick also
            // polls before it sends.
            client.PollEvents();
            writer.Reset();
            new RuntimeDataCommand { Data = new RiderRuntimeData { Id = 1, Status = RiderStatus.Running, Power = 200, Cadence = 85, Distance = Distance, Speed = Speed } }.Write(writer);
            // Sequenced delivery drops packets that arrive after a newer one, so only the latest
            // position matters.
            peer.Send(writer, DeliveryMethod.Sequenced);
        }

        public void PassSplit(short split, uint milliseconds)
        {
            // A separate writer, so this send does not collide with the timer's use of the shared
            // one.
            var command = new NetDataWriter();
            new SplitResultCommand { SplitIndex = split, Result = new SplitResult { UserId = 1, Time = milliseconds } }.Write(command);
            peer.Send(command, DeliveryMethod.ReliableOrdered);
        }

        public void Dispose()
        {
            // No new ticks are scheduled once the timer is disposed, so they do not send through a
            // stopped client.
            timer.Dispose();
            client.Stop();
        }
    }
}

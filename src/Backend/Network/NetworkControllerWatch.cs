using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using LiteNetLib.Utils;
using MPCommon.ClientCommand;
using MPCommon.Messages;
using MPCommon.ServerCommand;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// Watches a route's (or an event's) room: every other rider there becomes a NetRider that
    /// follows the runtime data the server relays, and split results are passed on.
    /// </summary>
    public class NetworkControllerWatch : NetworkController
    {
        private readonly Dictionary<ushort, NetRider> riders = new Dictionary<ushort, NetRider>();
        private readonly Dictionary<ushort, RiderStatusCommand> statuses = new Dictionary<ushort, RiderStatusCommand>();
        private readonly NetworkRuntimeDataUpdatePeriod updatePeriod = new NetworkRuntimeDataUpdatePeriod();

        public event Action<NetRider> RiderConnected;
        public event Action<NetRider> RiderDisconnected;
        /// <summary>
        /// A split's results arrived: the split index and every result so far, fastest first.
        /// </summary>
        public event Action<int, List<UserSplitResultData>> SplitDataChanged;

        public NetworkControllerWatch(NetworkControllerSetting setting, IEventAggregator messenger)
            : base(setting, messenger)
        {
        }

        /// <summary>
        /// 0 for a route's room; event controllers give their event's id.
        /// </summary>
        protected virtual int EventId => 0;

        protected override ConnectCommand CreateConnectCommand()
        {
            return new ConnectCommand
            {
                ClientAppId = setting.MpClientAppId,
                Watch = true,
                RouteId = setting.RouteId,
                EventId = EventId
            };
        }

        protected override void HandleMessage(MessageType type, NetDataReader reader)
        {
            switch (type)
            {
                case MessageType.RiderConnected:
                    AddRider(RiderConnectedCommand.Read(reader));
                    break;
                case MessageType.RiderDisconnected:
                    RemoveRider(RiderDisconnectedCommand.Read(reader).NetId);
                    break;
                case MessageType.RidersRuntimeData:
                    UpdateRiders(RidersRuntimeDataCommand.Read(reader));
                    break;
                case MessageType.RiderStatus:
                    var status = RiderStatusCommand.Read(reader);
                    statuses[status.NetId] = status;
                    break;
                case MessageType.SplitResults:
                    var results = SplitResultsCommand.Read(reader);
                    SplitDataChanged?.Invoke(results.SplitIndex, ToUserSplitResults(results.Results));
                    break;
            }
        }

        /// <summary>
        /// The server sends the room again after a reconnect, so the riders of the lost
        /// connection leave now.
        /// </summary>
        protected override void OnConnectionLost()
        {
            foreach (var netId in riders.Keys.ToList())
            {
                RemoveRider(netId);
            }
        }

        /// <summary>
        /// The rider of this user among those on the route; the network riders here, the own rider
        /// too in a ride.
        /// </summary>
        protected virtual IRider FindRider(int userId)
        {
            return riders.Values.FirstOrDefault(r => r.UserId == userId);
        }

        /// <summary>
        /// Own user id when riding, so that the server's echo of oneself is never added.
        /// </summary>
        protected virtual int OwnUserId => -1;

        private void AddRider(RiderConnectedCommand command)
        {
            if (command.RiderInfo.Id == OwnUserId || riders.ContainsKey(command.NetId))
            {
                return;
            }

            var rider = new NetRider(new NetRiderSettings
            {
                Route = setting.Trajectory,
                Sport = setting.Sport,
                BikeType = (BikeType)command.RiderInfo.BikeId,
                Weight = command.RiderInfo.Weight,
                UserId = command.RiderInfo.Id,
                RuntimeDataUpdatePeriod = updatePeriod
            }, command.RiderInfo);
            riders.Add(command.NetId, rider);
            updatePeriod.UpdateLowRatePeriod(ServerMtu, riders.Count, NetworkRuntimeDataUpdatePeriod.HighRatePacketCount);
            RiderConnected?.Invoke(rider);
        }

        private void RemoveRider(ushort netId)
        {
            statuses.Remove(netId);
            if (!riders.Remove(netId, out var rider))
            {
                return;
            }

            updatePeriod.UpdateLowRatePeriod(ServerMtu, riders.Count, NetworkRuntimeDataUpdatePeriod.HighRatePacketCount);
            RiderDisconnected?.Invoke(rider);
        }

        private void UpdateRiders(RidersRuntimeDataCommand command)
        {
            foreach (var record in command.Records)
            {
                if (!riders.TryGetValue(record.NetId, out var rider))
                {
                    continue;
                }

                statuses.TryGetValue(record.NetId, out var status);
                rider.UpdateRuntimeData(new RiderRuntimeData
                {
                    Id = rider.UserId,
                    Status = status?.Status ?? RiderStatus.Running,
                    Power = record.Power,
                    Cadence = record.Cadence,
                    Distance = record.Distance,
                    Speed = record.Speed,
                    Time = status?.Time ?? 0
                });
            }
        }

        private List<UserSplitResultData> ToUserSplitResults(List<SplitResult> results)
        {
            return results
                .OrderBy(r => r.Time)
                .Select((r, index) => new UserSplitResultData
                {
                    UserId = r.UserId,
                    Position = index + 1,
                    Time = TimeSpan.FromMilliseconds(r.Time)
                }.UpdateRiderInfo(FindRider(r.UserId)))
                .ToList();
        }
    }
}

using System;
using Caliburn.Micro;
using LiteNetLib.Utils;
using MPCommon.Messages;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Event;
using Sydenor.Backend.Training;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// Rides a group ride: runtime data carries the event time, and the finish is sent and
    /// confirmed like a race's.
    /// </summary>
    public class NetworkControllerGroupRide : NetworkControllerRide
    {
        private readonly GroupRideTraining groupRideTraining;

        /// <summary>
        /// The event manager is not needed here: the training gives the event time.
        /// </summary>
        public NetworkControllerGroupRide(GroupRideTraining training, EventManager eventManager,
            NetworkControllerSetting setting, IEventAggregator messenger)
            : base(training, setting, messenger)
        {
            groupRideTraining = training;
        }

        /// <summary>
        /// True once the server confirmed that it has this rider's finish.
        /// </summary>
        public bool FinishedConfirmed { get; private set; }

        /// <summary>
        /// Clock time of the first runtime data sent with status Finished; TimeSpan.MinValue
        /// before that.
        /// </summary>
        public TimeSpan FinishPacketTimeStamp { get; private set; } = TimeSpan.MinValue;

        protected override int EventId => groupRideTraining.GroupRide.Id;

        public TimeSpan TimeSinceFinishPacketSend(TimeSpan now)
        {
            return now - FinishPacketTimeStamp;
        }

        protected override RiderRuntimeData CreateRuntimeData()
        {
            var data = base.CreateRuntimeData();
            data.Time = (uint)(groupRideTraining.EventTime * 1000);
            return data;
        }

        protected override void OnRuntimeDataSent(RiderRuntimeData data)
        {
            if (data.Status == RiderStatus.Finished && FinishPacketTimeStamp == TimeSpan.MinValue)
            {
                FinishPacketTimeStamp = Clock.Now;
            }
        }

        protected override void HandleMessage(MessageType type, NetDataReader reader)
        {
            if (type == MessageType.FinishConfirmed)
            {
                FinishedConfirmed = true;
                return;
            }

            base.HandleMessage(type, reader);
        }
    }
}

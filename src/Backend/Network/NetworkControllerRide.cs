/*
 * Extends the watching network controller so the local rider takes part in the room. The connect
 * command is marked as not watching and carries the main rider's info, the main rider is resolved
 * locally instead of through the base lookup, and each update sends a fresh runtime data snapshot
 * once the period has elapsed. Subclasses can replace how the snapshot is built or react after it
 * was sent successfully.
 */
using Caliburn.Micro;
using LiteNetLib;
using MPCommon.ClientCommand;
using MPCommon.Messages;
using PeldaRia.Utils.Clocks;
using System;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// Rides in the room: joins with the main rider's info and sends its runtime data about ten
    /// times a second, besides watching the other riders.
    /// </summary>
    public class NetworkControllerRide : NetworkControllerWatch
    {
        private static readonly TimeSpan RuntimeDataPeriod = TimeSpan.FromMilliseconds(100);

        protected readonly RouteTraining training;

        /// <summary>
        /// Starts at zero, so the first update after connecting sends at once.
        /// </summary>
        private TimeSpan nextRuntimeDataTime = TimeSpan.Zero;

        public NetworkControllerRide(RouteTraining training, NetworkControllerSetting setting, IEventAggregator messenger)
            : base(setting, messenger)
        {
            this.training = training ?? throw new ArgumentNullException(nameof(training));
        }

        protected override int OwnUserId => training.MainRider.UserId;

        protected override ConnectCommand CreateConnectCommand()
        {
            var command = base.CreateConnectCommand();
            command.Watch = false;
            command.RiderInfo = NetworkRuntimeDataFactory.CreateRiderInfo(training);
            return command;
        }

        protected override IRider FindRider(int userId)
        {
            return userId == training.MainRider.UserId ? training.MainRider : base.FindRider(userId);
        }

        protected override void OnUpdate()
        {
            var now = Clock.Now;
            // Updates before the connection is up, or before the due time, send nothing and leave
            // the schedule untouched.
            if (!Connected || now < nextRuntimeDataTime)
            {
                return;
            }

            // The next time is counted from now, not from the previous due time, so a late update
            // pushes later sends back rather than sending a burst to catch up; e.g. an update at
            // 250 ms sets the next send to 350 ms.
            nextRuntimeDataTime = now + RuntimeDataPeriod;
            var data = CreateRuntimeData();
            // Sequenced delivery; OnRuntimeDataSent runs only when Send reports true, yet the time
            // slot is spent even when it reports false, so a failed send waits a full period.
            if (Send(w => new RuntimeDataCommand { Data = data }.Write(w), DeliveryMethod.Sequenced))
            {
                OnRuntimeDataSent(data);
            }
        }

        protected virtual RiderRuntimeData CreateRuntimeData()
        {
            return NetworkRuntimeDataFactory.CreateNormalRuntimeData(training);
        }

        protected virtual void OnRuntimeDataSent(RiderRuntimeData data)
        {
        }
    }
}

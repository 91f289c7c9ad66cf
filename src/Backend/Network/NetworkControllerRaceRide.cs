using System;
using System.Collections.Generic;
using Caliburn.Micro;
using LiteNetLib;
using LiteNetLib.Utils;
using MPCommon.ClientCommand;
using MPCommon.Messages;
using MPCommon.ServerCommand;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// Races an online race: reports the main rider's split times, sends the finish time with the
    /// runtime data, and learns when the server has the finish.
    /// </summary>
    public class NetworkControllerRaceRide : NetworkControllerRide
    {
        private readonly RaceTraining raceTraining;
        private readonly RouteDetailSplitData[] splits;
        /// <summary>
        /// Every split this rider passed; all are sent again after a reconnect.
        /// </summary>
        private readonly List<SplitResultCommand> ownSplitResults = new List<SplitResultCommand>();
        private SplitResult finishResult;

        public NetworkControllerRaceRide(RaceTraining training, RouteDetailSplitData[] splits,
            NetworkControllerSetting setting, IEventAggregator messenger)
            : base(training, setting, messenger)
        {
            raceTraining = training;
            this.splits = splits ?? Array.Empty<RouteDetailSplitData>();
        }

        /// <summary>
        /// True once the server confirmed that it has this rider's finish.
        /// </summary>
        public bool IsFinishStatusConfirmed { get; private set; }

        protected override int EventId => raceTraining.OnlineRace.Id;

        /// <summary>
        /// The last split is the finish; its time goes into every later runtime data.
        /// </summary>
        public void SetSplitResult(int splitIndex, int userId, TimeSpan time)
        {
            var command = new SplitResultCommand
            {
                SplitIndex = (short)splitIndex,
                Result = new SplitResult { UserId = userId, Time = (uint)time.TotalMilliseconds }
            };
            ownSplitResults.Add(command);
            if (splitIndex == splits.Length - 1)
            {
                finishResult = command.Result;
            }

            Send(command.Write, DeliveryMethod.ReliableOrdered);
        }

        protected override RiderRuntimeData CreateRuntimeData()
        {
            return NetworkRuntimeDataFactory.CreateOnlineRaceRuntimeData(raceTraining, finishResult);
        }

        protected override void OnWelcome(WelcomeCommand welcome)
        {
            foreach (var command in ownSplitResults)
            {
                Send(command.Write, DeliveryMethod.ReliableOrdered);
            }
        }

        protected override void HandleMessage(MessageType type, NetDataReader reader)
        {
            if (type == MessageType.FinishConfirmed)
            {
                IsFinishStatusConfirmed = true;
                return;
            }

            base.HandleMessage(type, reader);
        }
    }
}

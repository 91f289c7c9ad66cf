using System.Collections.Generic;
using Caliburn.Micro;
using LiteNetLib;
using MPCommon.ClientCommand;
using MPCommon.ServerCommand;
using Sydenor.Backend.Event;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// Watches an online race; split results that are asked for before the connection is up are
    /// asked for once it is.
    /// </summary>
    public class NetworkControllerRaceWatch : NetworkControllerWatch
    {
        private readonly EventData race;
        private readonly List<short> pendingRequests = new List<short>();

        public NetworkControllerRaceWatch(EventData race, NetworkControllerSetting setting, IEventAggregator messenger)
            : base(setting, messenger)
        {
            this.race = race;
        }

        protected override int EventId => race.Id;

        /// <summary>
        /// The answer comes as SplitDataChanged.
        /// </summary>
        public void RequestSplitResults(short splitIndex)
        {
            var command = new RequestSplitResultsCommand { SplitIndex = splitIndex };
            if (!Send(command.Write, DeliveryMethod.ReliableOrdered))
            {
                pendingRequests.Add(splitIndex);
            }
        }

        protected override void OnWelcome(WelcomeCommand welcome)
        {
            var requests = pendingRequests.ToArray();
            pendingRequests.Clear();
            foreach (var splitIndex in requests)
            {
                RequestSplitResults(splitIndex);
            }
        }
    }
}

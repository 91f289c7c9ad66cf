/*
 * A NetworkControllerRide whose connect command claims protocol version 0, so the multiplayer
 * server sees an outdated client. Everything else is inherited unchanged.
 */
using Caliburn.Micro;
using MPCommon.ClientCommand;
using Sydenor.Backend.Network;
using Sydenor.Backend.Training;

namespace Sydenor.Tests.Backend.Network.Multiplayer
{
    /// <summary>
    /// A ride of a client that speaks an older protocol version.
    /// </summary>
    internal sealed class OldClientRide : NetworkControllerRide
    {
        public OldClientRide(RouteTraining training, NetworkControllerSetting setting, IEventAggregator messenger)
            : base(training, setting, messenger)
        {
        }

        protected override ConnectCommand CreateConnectCommand()
        {
            // The base class builds the full command; only its protocol version is overwritten.
            var command = base.CreateConnectCommand();
            command.ProtocolVersion = 0;
            return command;
        }
    }
}

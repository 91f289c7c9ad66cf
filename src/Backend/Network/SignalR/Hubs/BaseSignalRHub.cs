/*
 * Abstract base for hubs that talk through a shared ISignalRProvider and subscribe to the event
 * aggregator; subclasses implement connecting and disconnecting, each reporting success as a
 * boolean.
 */
using System.Threading.Tasks;
using BestHTTP.PlatformSupport.Memory;
using BestHTTP.SignalRCore;
using Caliburn.Micro;
using JetBrains.Annotations;

namespace Sydenor.Backend.Network.SignalR.Hubs
{
    public abstract class BaseSignalRHub : EventAggregatorSubscriber
    {
        protected ISignalRProvider SignalRHubProvider { get; }
        
        protected BaseSignalRHub(ISignalRProvider signalRHubService, IEventAggregator messenger) : base(messenger, true)
        {
            SignalRHubProvider = signalRHubService;
        }
        
        public abstract Task<bool> ConnectAsync();

        public abstract Task<bool> DisconnectAsync();
    }
}

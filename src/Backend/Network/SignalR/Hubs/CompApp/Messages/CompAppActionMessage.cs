/*
 * Messages carrying an incoming app action, optionally with a typed payload.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages
{
    public class CompAppActionMessage
    {
        public CompAppActionMessage(CompAppIncomingActionType action)
        {
            Action = action;
        }

        public CompAppIncomingActionType Action { get; }
    }

    public class CompAppActionMessage<T> : CompAppActionMessage
    {
        public CompAppActionMessage(CompAppIncomingActionType action, T data) : base(action)
        {
            Data = data;
        }
        
        /// <summary>
        /// Parses the JSON string into T before chaining to the typed constructor, so a parse
        /// failure throws from this constructor.
        /// </summary>
        public CompAppActionMessage(CompAppIncomingActionType action, string data) : this(action, SignalRJson.FromString<T>(data))
        {
        }
    
        public T Data { get; }
    }
}

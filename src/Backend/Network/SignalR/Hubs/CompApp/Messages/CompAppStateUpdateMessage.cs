/*
 * Message carrying the app state as an already serialized string.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages
{
    public class CompAppStateUpdateMessage
    {
        public CompAppStateUpdateMessage(string appState)
        {
            this.AppState = appState;
        }
        
        public string AppState { get; }
    }
}

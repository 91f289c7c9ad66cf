// Stand-in for BestHTTP's SignalR Core ConnectionStates: the states of a hub connection.
namespace BestHTTP.SignalRCore
{
    public enum ConnectionStates
    {
        Initial,
        Authenticating,
        Negotiating,
        Redirected,
        Reconnecting,
        Connected,
        CloseInitiated,
        Closed
    }
}

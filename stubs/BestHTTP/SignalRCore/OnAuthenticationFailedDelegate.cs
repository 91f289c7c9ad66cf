// Stand-in for BestHTTP's SignalR Core delegate raised when an authentication provider failed, with the reason.
namespace BestHTTP.SignalRCore
{
    public delegate void OnAuthenticationFailedDelegate(IAuthenticationProvider provider, string reason);
}

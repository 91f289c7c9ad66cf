// Stand-in for BestHTTP's SignalR Core delegate raised when an authentication provider got its credentials.
namespace BestHTTP.SignalRCore
{
    public delegate void OnAuthenticationSuccededDelegate(IAuthenticationProvider provider);
}

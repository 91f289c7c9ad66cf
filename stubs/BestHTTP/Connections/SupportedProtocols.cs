// Stand-in for BestHTTP's SupportedProtocols: the protocol that a URI's scheme names.
namespace BestHTTP.Connections
{
    public enum SupportedProtocols
    {
        Unknown,
        HTTP,
        WebSocket
    }
}

// Stand-in for BestHTTP's SignalR Core JSON hub protocol: carries the encoder that writes and reads the arguments.
namespace BestHTTP.SignalRCore
{
    public sealed class JsonProtocol
    {
        public JsonProtocol(IEncoder encoder)
        {
            Encoder = encoder;
        }

        public IEncoder Encoder { get; }
    }
}

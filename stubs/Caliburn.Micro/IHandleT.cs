// Stand-in for Caliburn.Micro's IHandle<TMessage>: the event aggregator calls Handle for each message of that type.
namespace Caliburn.Micro
{
    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }
}

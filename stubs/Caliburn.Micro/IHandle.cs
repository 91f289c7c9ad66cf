// Stand-in for Caliburn.Micro's IHandle: marks a class that handles messages of the event aggregator.
namespace Caliburn.Micro
{
    public interface IHandle
    {
    }
}

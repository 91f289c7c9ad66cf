/*
 * Immutable event pairing a local activity id with its send state; ActivityManager publishes it
 * when an upload starts, fails or succeeds.
 */
namespace Sydenor.Backend.Activity
{
    public class ActivitySendRefreshedMessage
    {
        public int LocalId { get; }
        public ActivitySendState State { get; }

        public ActivitySendRefreshedMessage(int localId, ActivitySendState state)
        {
            LocalId = localId;
            State = state;
        }
    }
}

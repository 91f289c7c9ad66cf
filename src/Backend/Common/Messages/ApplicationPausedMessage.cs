/*
 * Immutable message that carries whether the application is paused, a value fixed once in the
 * constructor.
 */
namespace Sydenor.Backend.Common.Messages
{
    public class ApplicationPausedMessage
    {
        public bool IsPaused { get; }

        public ApplicationPausedMessage(bool isPaused)
        {
            IsPaused = isPaused;
        }
    }
}

/*
 * Hands out sequential event ids starting at 0, with a lock so concurrent callers never receive
 * the same value.
 */
namespace Sydenor.Backend.AnalyticsNew.Common
{
    /// <summary>
    /// ID generator for <see cref="BasicAnalyticEventBuilder"/> purposes
    /// </summary>
    public class BasicAnalyticsEventIdGenerator : IAnalyticsEventIdGenerator
    {
        private readonly object generatorLock;
        private          uint   eventId;

        public BasicAnalyticsEventIdGenerator()
        {
            generatorLock = new object();
            eventId       = 0;
        }

        public uint GenerateEventId()
        {
            lock (generatorLock)
            {
                // Returns the value before incrementing. After uint.MaxValue it wraps to 0 in an
                // unchecked context.
                return eventId++;
            }
        }
    }
}

/*
 * Supplies the server time in UTC and whether it has been synchronized.
 */
using System;

namespace Sydenor.Backend.Utils.DateTimeHelper
{
    public interface IServerDateTimeProvider
    {
        DateTime ServerTimeUtc { get; }

        bool ServerTimeSynchronized { get; }
    }
}

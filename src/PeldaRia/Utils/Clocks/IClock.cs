using System;

namespace PeldaRia.Utils.Clocks
{
    /// <summary>
    /// A monotonic time source; Now is the time since the clock's start.
    /// </summary>
    public interface IClock
    {
        TimeSpan Now { get; }
    }
}

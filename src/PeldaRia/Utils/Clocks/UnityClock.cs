using System;
using UnityEngine;

namespace PeldaRia.Utils.Clocks
{
    /// <summary>
    /// Clock of the Unity engine: real seconds since startup as the engine reports them
    /// (Time.realtimeSinceStartup), unaffected by time scaling.
    /// </summary>
    public class UnityClock : IClock
    {
        public static readonly IClock ClockInstance = new UnityClock();

        private UnityClock()
        {
        }

        public TimeSpan Now => TimeSpan.FromSeconds(Time.realtimeSinceStartup);
    }
}

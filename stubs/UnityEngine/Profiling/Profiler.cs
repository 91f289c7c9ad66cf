// Stand-in for the Unity engine's Profiler: the memory figures of this process.
using System;
using System.Diagnostics;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalReservedMemoryLong()
        {
            return Process.GetCurrentProcess().WorkingSet64;
        }

        public static long GetTotalAllocatedMemoryLong()
        {
            return GC.GetTotalMemory(false);
        }

        public static long GetMonoUsedSizeLong()
        {
            return GC.GetTotalMemory(false);
        }
    }
}

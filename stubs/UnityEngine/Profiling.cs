/*
 * Part of the stand-in for the Unity engine: the Profiler's memory figure, taken from the .NET
 * garbage collector.
 */
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }
    }
}

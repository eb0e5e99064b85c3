// Stand-in for the Unity engine: UnityEngine.Profiling.Profiler and Unity.Profiling's ProfilerRecorder.
// Memory figures come from the .NET garbage collector; no render statistics exist here.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>Bytes in use on the managed heap.</summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);

        /// <summary>Bytes the managed heap has committed (never below the allocated figure).</summary>
        public static long GetTotalReservedMemoryLong() => Math.Max(GC.GetGCMemoryInfo().TotalCommittedBytes, GC.GetTotalMemory(false));
    }
}

namespace Unity.Profiling
{
    public readonly struct ProfilerCategory
    {
        public static readonly ProfilerCategory Render = default;
    }

    /// <summary>Records a named statistic; nothing is rendered here, so every statistic reads 0.</summary>
    public struct ProfilerRecorder
    {
        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName) => new ProfilerRecorder();

        public long LastValue => 0;
    }
}

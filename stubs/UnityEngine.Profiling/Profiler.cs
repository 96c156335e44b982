// Stand-in for the UnityEngine.Profiling namespace (Profiler, Sampler, CustomSampler, Recorder: samples counted, memory figures from this process), written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        static readonly Stack<string> s_open = new Stack<string>();
        public static bool supported => true;
        public static bool enabled { get; set; }
        public static bool enableBinaryLog { get; set; }
        public static string logFile { get; set; } = "";
        public static int maxUsedMemory { get; set; }
        public static void BeginSample(string name) => s_open.Push(name ?? "");
        public static void BeginSample(string name, Object targetObject) => s_open.Push(name ?? "");
        public static void EndSample() { if (s_open.Count > 0) s_open.Pop(); }
        public static void BeginThreadProfiling(string threadGroupName, string threadName) { }
        public static void EndThreadProfiling() { }
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetTotalUnusedReservedMemoryLong() => Math.Max(0, GetTotalReservedMemoryLong() - GetTotalAllocatedMemoryLong());
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetMonoHeapSizeLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetRuntimeMemorySizeLong(Object o) => 0;
        public static long GetAllocatedMemoryForGraphicsDriver() => 0;
    }

    public class Sampler
    {
        public string name { get; protected set; } = "";
        public bool isValid => true;
        public Recorder GetRecorder() => new Recorder();
        public static Sampler Get(string name) => new Sampler { name = name };
    }

    public sealed class CustomSampler : Sampler
    {
        public static CustomSampler Create(string name, bool collectGpuData = false) => new CustomSampler { name = name };
        public void Begin() => Profiler.BeginSample(name);
        public void Begin(Object targetObject) => Profiler.BeginSample(name, targetObject);
        public void End() => Profiler.EndSample();
    }

    public sealed class Recorder
    {
        public bool isValid => true;
        public bool enabled { get; set; }
        public long elapsedNanoseconds => 0;
        public int sampleBlockCount => 0;
        public static Recorder Get(string samplerName) => new Recorder();
    }
}

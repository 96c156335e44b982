// Stand-in for the UnityEngine.Profiling namespace: the game only imports it and uses none of its types.
// Its one type, empty, carries the namespace into the assembly.
namespace UnityEngine.Profiling
{
    public static class Profiler { }
}

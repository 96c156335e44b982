using UnityEngine;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// Provides a convenient way to profile code by adding calls to x.StartProfile(tag) and x.EndProfile(tag) between the code you want to profile, giving them the same tag.
/// </summary>
public class Profile
{
    /// <summary>
    /// Struct used to record profiling for a particular tag in the code.
    /// </summary>
    public struct ProfilePoint
    {
        /// <summary>
        /// realtimeSinceStartup at the last StartProfile, used by EndProfile to measure the call.
        /// </summary>
        public float lastTimeRecorded;
        public float totalTime;
        public int totalCalls;
        public float timeOverLastCycle;
        public float timeOverCurrentCycle;
        public int callsOverCurrentCycle;
        public int callsOverLastCycle;
        /// <summary>
        /// Shortest and longest of the previous cycle, copied when a new cycle starts.
        /// </summary>
        public float lastShortestTime;
        public float lastLongestTime;
        public float shortestTime;
        public float longestTime;
        /// <summary>
        /// Game time the current cycle began; starts at 0, so the first call usually begins a
        /// cycle.
        /// </summary>
        public float lastCycleTime;
    }

    /// <summary>
    /// Dictionary used to store each tag's profiling records against a unique string tag for each .StartProfile()/EndProfile() pair.
    /// </summary>
    static Dictionary<string, ProfilePoint> profiles = new Dictionary<string, ProfilePoint>();

    /// <summary>
    /// Time in seconds over which to accumulate data for periods when we are displaying statistics of the last period (variables that contain 'OverLastCycle' in their names)
    /// </summary>
    const float CYCLE_PERIOD = 2;

    /// <summary>
    /// Private constructor: the class is used only through its static members.
    /// </summary>
    private Profile()
    {
    }

    /// <summary>
    /// Start the profiling counter for a particular tag. Profile points using the same tag should have a .EndProfile(tag) call after them to complete the profile.
    /// </summary>
    /// <param name="tag">The tag for the profiling.</param>
    public static void StartProfile(string tag)
    {
        //this function is pointless and can break if the game is paused
        if (Time.timeScale == 0)
            return;

        //create a roundend record of the calls and processing time of the last few seconds, provided there has been at least one call recorded
        ProfilePoint temp;
        // An unknown tag yields a zeroed record, which is then stored, so the first call creates
        // it.
        profiles.TryGetValue(tag, out temp);

        // Cycle timing uses scaled Time.time while call durations use realtimeSinceStartup.
        if (Time.time - temp.lastCycleTime >= CYCLE_PERIOD)
        {
            temp.lastCycleTime = Time.time;

            temp.timeOverLastCycle = temp.timeOverCurrentCycle;
            temp.callsOverLastCycle = temp.callsOverCurrentCycle;
            temp.timeOverCurrentCycle = 0;
            temp.callsOverCurrentCycle = 0;
            temp.lastLongestTime = temp.longestTime;
            temp.lastShortestTime = temp.shortestTime;
            temp.longestTime = 0;
            // 9999 acts as a not-yet-measured value so the first measurement becomes the shortest.
            temp.shortestTime = 9999;
        }

        // Calls are counted at start, time at end, so an unmatched start still adds a call.
        temp.callsOverCurrentCycle++;

        temp.lastTimeRecorded = Time.realtimeSinceStartup;
        // ProfilePoint is a struct, so the changed copy must be written back to the dictionary.
        profiles[tag] = temp;
    }

    /// <summary>
    /// End profiling a particular tag, recording the time elapsed since the matching .StartProfile() call.
    /// </summary>
    /// <param name="tag">The tag for the profiling.</param>
    public static void EndProfile(string tag)
    {
        //this function is pointless and can break if the game is paused
        if (Time.timeScale == 0)
            return;

        if (!profiles.ContainsKey(tag))
        {
            Debug.LogError("Can only end profiling for a tag which has already been started (tag was " + tag + ")");
            return;
        }

        //get relevant value
        ProfilePoint temp = profiles[tag];

        float time = Time.realtimeSinceStartup;

        // Nested or repeated starts with the same tag overwrite lastTimeRecorded, so only the
        // innermost pair is measured.
        float curMeasure = time - temp.lastTimeRecorded;
        temp.totalTime += curMeasure;
        temp.timeOverCurrentCycle += curMeasure;
        if (curMeasure > temp.longestTime)
            temp.longestTime = curMeasure;
        if (curMeasure < temp.shortestTime)
            temp.shortestTime = curMeasure;
        ++temp.totalCalls;
        // Written back for the same struct-copy reason as in StartProfile.
        profiles[tag] = temp;
    }

    /// <summary>
    /// Reset all profiling.
    /// </summary>
    public static void Reset()
    {
        profiles.Clear();
    }

    /// <summary>
    /// Outputs results of profiling to Log.
    /// </summary>
    public static void PrintResults()
    {
        // Wall-clock time since startup, not game time, reported as total runtime.
        float gameTime = Time.realtimeSinceStartup;

        var sb = new StringBuilder();

        sb.Append("============================\n\t\t\t\tProfile results:\n============================\n");

        foreach (var pointPair in profiles)
        {
            double processTime = pointPair.Value.totalTime;
            int totalCalls = pointPair.Value.totalCalls;

            // Tags started but never ended have no total calls and are left out of the report.
            if (totalCalls >= 1)
            {
                sb.Append("\nProfile ");
                sb.Append(pointPair.Key);
                sb.Append(" took ");
                sb.Append(processTime.ToString("F5"));
                sb.Append(" seconds to complete over ");
                sb.Append(totalCalls);
                sb.Append(" iteration");

                if (totalCalls != 1)
                {
                    sb.Append("s");
                }

                sb.Append(", averaging ");
                // Average per call, e.g. 0.5 seconds over 100 calls gives 0.005.
                sb.Append((processTime / totalCalls).ToString("F5"));
                sb.Append(" seconds per call.");

                sb.Append(" Last cycle took ");
                sb.Append(pointPair.Value.timeOverLastCycle.ToString("F5"));
                sb.Append(" over ");
                sb.Append(pointPair.Value.callsOverLastCycle);
                sb.Append(" calls. Longest = ");
                sb.Append(pointPair.Value.lastLongestTime.ToString("F5"));
                sb.Append(" Shortest = ");
                sb.Append(pointPair.Value.lastShortestTime.ToString("F5"));
                sb.Append(" . Current Longest = ");
                sb.Append(pointPair.Value.longestTime.ToString("F5"));
                sb.Append(" Shortest = ");
                sb.Append(pointPair.Value.shortestTime.ToString("F5"));
            }
        }

        sb.Append("\n\n============================\n\t\tTotal runtime: ");
        sb.Append(gameTime.ToString("F3"));
        sb.Append(" seconds\n============================");

        Debug.Log(sb.ToString());
    }
}

/*
 * Produces a repeatable pseudorandom sequence from a float seed using a linear congruential step;
 * each helper uses one getRandom draw.
 */
using UnityEngine;

/// <summary>
/// Class to generate a sequence of pseudorandom numbers repeatably
/// </summary>
public class RandomSeed
{
    /// <summary>
    /// Current seed value
    /// </summary>
    public float Seed
    {
        get { return seed; }
    }

    public RandomSeed(float Seed)
    {
        seed = Seed;
    }

    public float getRandom()
    {
        // From seed 1, 1*9301+49297 gives 58598, which is below 233280, so getRandom returns about
        // 0.251.
        seed = (seed * 9301 + 49297) % 233280;
        return seed / (233280);
    }

    public float getNumInRange(float bottom, float top)
    {
        float amount = top - bottom;
        float rand = getRandom();

        return bottom + amount * rand;
    }

    public int getIntInRange(int bottom, int top)
    {
        float amount = top - bottom;
        float rand = getRandom();

        // For example, a range of 0 to 10 with a draw of 0.251 floors 2.51 to 2.
        return Mathf.FloorToInt(bottom + amount * rand);
    }

    public bool getBool()
    {
        return getRandom() < 0.5f;
    }

    float seed;
}

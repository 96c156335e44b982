/*
 * Packs two to four values in the 0–1 range into one float by clamping each, quantizing it to a
 * fixed number of levels and shifting the integers into separate bit fields. Every overload fills
 * at most 24 bits, so the integer sum stays exactly representable as a float.
 */
using UnityEngine;

public static class Packer
{
    public static float ToFloat(float x, float y, float z, float w)
    {
        x = x < 0f ? 0f : 1f < x ? 1f : x;
        y = y < 0f ? 0f : 1f < y ? 1f : y;
        z = z < 0f ? 0f : 1f < z ? 1f : z;
        w = w < 0f ? 0f : 1f < w ? 1f : w;

        // Each value gets six bits, with x lowest. For example, x = 0.5 gives floor(31.5) = 31,
        // and w = 1 adds 63 << 18.
        return (Mathf.FloorToInt(w * 63f) << 18) + (Mathf.FloorToInt(z * 63f) << 12) + (Mathf.FloorToInt(y * 63f) << 6) + Mathf.FloorToInt(x * 63f);
    }

    public static float ToFloat(Vector4 factor)
    {
        return ToFloat(Mathf.Clamp01(factor.x), Mathf.Clamp01(factor.y), Mathf.Clamp01(factor.z), Mathf.Clamp01(factor.w));
    }

    public static float ToFloat(float x, float y, float z)
    {
        x = x < 0f ? 0f : 1f < x ? 1f : x;
        y = y < 0f ? 0f : 1f < y ? 1f : y;
        z = z < 0f ? 0f : 1f < z ? 1f : z;

        return (Mathf.FloorToInt(z * 255f) << 16) + (Mathf.FloorToInt(y * 255f) << 8) + Mathf.FloorToInt(x * 255f);
    }

    public static float ToFloat(float x, float y)
    {
        x = x < 0f ? 0f : 1f < x ? 1f : x;
        y = y < 0f ? 0f : 1f < y ? 1f : y;

        return (Mathf.FloorToInt(y * 4095f) << 12) + Mathf.FloorToInt(x * 4095f);
    }
}

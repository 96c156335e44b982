/*
 * In Start, walks the platform entries and, for each one accepted by ShouldSetParams, checks
 * whether PlayerCamera.Instance is set.
 */
using UnityEngine;

public class CustomisePostEffectsForPlatform : CustomiseForPlatform
{
    [System.Serializable]
    public class PlatformParamsData
    {
        public Platform Platform;
        public bool BloomEnabled;
    }

    public PlatformParamsData[] PlatformParams;

    void Start()
    {
        foreach (var platformParam in PlatformParams)
        {
            if (ShouldSetParams(platformParam.Platform))
            {
                if (PlayerCamera.Instance != null)
                {
                }
            }
        }
    }
}

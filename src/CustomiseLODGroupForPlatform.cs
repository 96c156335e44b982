/*
 * In Awake, enables or disables the LODGroup on this object according to each platform entry
 * accepted by ShouldSetParams; the last matching entry decides the result.
 */
using UnityEngine;

public class CustomiseLODGroupForPlatform : CustomiseForPlatform
{
    [System.Serializable]
    public class PlatformParamsData
    {
        public Platform Platform;
        public bool Enabled;
    }

    public PlatformParamsData[] PlatformParams;

    void Awake()
    {
        foreach (var platformParam in PlatformParams)
        {
            if (ShouldSetParams(platformParam.Platform))
            {
                GetComponent<LODGroup>().enabled = platformParam.Enabled;
            }
        }
    }
}

/*
 * In Awake, moves this GameObject to the layer given by each platform entry accepted by
 * ShouldSetParams, so the last matching entry's layer wins.
 */
using UnityEngine;

public class CustomiseLayerForPlatform : CustomiseForPlatform
{
    [System.Serializable]
    public class PlatformParamsData
    {
        public Platform Platform;
        public int Layer;
    }

    public PlatformParamsData[] PlatformParams;

    void Awake()
    {
        foreach (var platformParam in PlatformParams)
        {
            if (ShouldSetParams(platformParam.Platform))
            {
                gameObject.layer = platformParam.Layer;
            }
        }
    }
}

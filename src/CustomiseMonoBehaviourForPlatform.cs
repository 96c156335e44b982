/*
 * In Awake, enables or disables the MonoBehaviour referenced by each platform entry accepted by
 * ShouldSetParams; that component may live on any object, not only on this one.
 */
using UnityEngine;

public class CustomiseMonoBehaviourForPlatform : CustomiseForPlatform
{
    [System.Serializable]
    public class PlatformParamsData
    {
        public Platform Platform;
        public MonoBehaviour MonoBehaviour;
        public bool Enabled;
    }

    public PlatformParamsData[] PlatformParams;

    void Awake()
    {
        foreach (var platformParam in PlatformParams)
        {
            if (ShouldSetParams(platformParam.Platform))
            {
                platformParam.MonoBehaviour.enabled = platformParam.Enabled;
            }
        }
    }
}

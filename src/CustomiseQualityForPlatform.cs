/*
 * Overrides Unity's global shadow quality settings while this component is enabled and puts the
 * saved values back when it is disabled. OnEnable and OnDisable apply the same ShouldSetParams
 * filter, so values are only restored for platform entries that were applied.
 */
using UnityEngine;

public class CustomiseQualityForPlatform : CustomiseForPlatform
{
    [System.Serializable]
    public class PlatformParamsData
    {
        public Platform Platform;
        public ShadowResolution ShadowResolution;
        public ShadowQuality ShadowQuality;
        public float ShadowDistance;
    }

    public PlatformParamsData[] PlatformParams;

    /// <summary>
    /// These hold the values read just before each override in OnEnable, and OnDisable writes them
    /// back.
    /// </summary>
    ShadowResolution mOriginalShadowResolution;
    ShadowQuality mOriginalShadowQuality;
    float mOriginalShadowDistance;

    void OnEnable()
    {
        foreach (var platformParam in PlatformParams)
        {
            if (ShouldSetParams(platformParam.Platform))
            {
                // Each original value is captured before its setting is replaced, so OnDisable
                // restores the value that was active before enabling.
                mOriginalShadowResolution = QualitySettings.shadowResolution;
                QualitySettings.shadowResolution = platformParam.ShadowResolution;
                mOriginalShadowQuality = QualitySettings.shadows;
                QualitySettings.shadows = platformParam.ShadowQuality;
                mOriginalShadowDistance = QualitySettings.shadowDistance;
                QualitySettings.shadowDistance = platformParam.ShadowDistance;
            }
        }
    }

    void OnDisable()
    {
        foreach (var platformParam in PlatformParams)
        {
            if (ShouldSetParams(platformParam.Platform))
            {
                QualitySettings.shadowResolution = mOriginalShadowResolution;
                QualitySettings.shadows = mOriginalShadowQuality;
                QualitySettings.shadowDistance = mOriginalShadowDistance;
            }
        }
    }
}

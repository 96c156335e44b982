/*
 * In Awake, scales and restricts the Light on this object for each platform entry accepted by
 * ShouldSetParams.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CustomiseLightForPlatform : CustomiseForPlatform
{
    [System.Serializable]
    public class PlatformParamsData
    {
        public Platform Platform;
        public bool Enabled = true;
        public LightShadows Shadows;
        public LightShadowResolution LightShadowResolution;
        public float RangeScalar = 1;
        public float IntensityScalar = 1;
        public LightRenderMode RenderMode;
        public LayerMask ExcludeLayers;
    }

    public PlatformParamsData[] PlatformParams;

    protected virtual void Awake()
    {
        foreach (var platformParam in PlatformParams)
        {
            if (ShouldSetParams(platformParam.Platform))
            {
                Light light = GetComponent<Light>();

                // The AND can only switch the light off, never on, and this component then mirrors
                // that state.
                light.enabled &= platformParam.Enabled;
                enabled = light.enabled;

                // Lights that start with no shadows stay without shadows.
                if (light.shadows != LightShadows.None)
                {
                    light.shadows = platformParam.Shadows;
                    light.shadowResolution = platformParam.LightShadowResolution;
                }

                light.renderMode = platformParam.RenderMode;
                // These multiply rather than assign, so two matching entries with RangeScalar 0.5
                // leave a quarter of the range.
                light.range *= platformParam.RangeScalar;
                light.intensity *= platformParam.IntensityScalar;
                // Clears the excluded bits: excluding layer 8 (mask 256) removes only bit 8 from
                // the culling mask.
                light.cullingMask &= ~(int)platformParam.ExcludeLayers;
            }
        }
    }
}

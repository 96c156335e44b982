/*
 * In Awake, scales the ParticleSystem's start lifetime and toggles its lights module for each
 * platform entry accepted by ShouldSetParams.
 */
using UnityEngine;

public class CustomiseParticleSystemForPlatform : CustomiseForPlatform
{
    [System.Serializable]
    public class PlatformParamsData
    {
        public Platform Platform;
        public bool LightsModuleEnabled;
        public float LifetimeMultiplier = 1;
    }

    public PlatformParamsData[] PlatformParams;

    void Awake()
    {
        foreach (var platformParam in PlatformParams)
        {
            if (ShouldSetParams(platformParam.Platform))
            {
                ParticleSystem ps = GetComponent<ParticleSystem>();

                // Module structs are handles onto the system, so writes through these local copies
                // take effect; the multiplier compounds across matching entries.
                ParticleSystem.MainModule main = ps.main;
                main.startLifetimeMultiplier *= platformParam.LifetimeMultiplier;

                ParticleSystem.LightsModule lights = ps.lights;
                lights.enabled = platformParam.LightsModuleEnabled;
            }
        }
    }
}

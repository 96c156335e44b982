using UnityEngine;
using UnityEngine.Rendering;

public class CustomiseRendererForPlatform : CustomiseForPlatform
{
    [System.Serializable]
    public class PlatformParamsData
    {
        [System.Serializable]
        public class MaterialSwap
        {
            public int MaterialIndex;
            public Material Material;
        }

        public Platform Platform;
        public ShadowCastingMode ShadowCastingMode;
        public MaterialSwap[] MaterialSwaps;
    }

    public PlatformParamsData[] PlatformParams;

    void Awake()
    {
        foreach (var platformParam in PlatformParams)
        {
            if (ShouldSetParams(platformParam.Platform))
            {
                Renderer renderer = GetComponent<Renderer>();

                renderer.shadowCastingMode = platformParam.ShadowCastingMode;

                // Without swaps the shared materials are left untouched.
                if (platformParam.MaterialSwaps.Length > 0)
                {
                    // The new array starts all null, so any slot without a swap ends up with no
                    // material, not its previous one.
                    Material[] materials = new Material[renderer.sharedMaterials.Length];

                    foreach (var materialSwap in platformParam.MaterialSwaps)
                    {
                        materials[materialSwap.MaterialIndex] = materialSwap.Material;
                    }

                    renderer.sharedMaterials = materials;
                }
            }
        }
    }
}

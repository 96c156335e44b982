/*
 * In Awake, sets the shadow casting mode of this object's Renderer and replaces chosen material
 * slots for each platform entry accepted by ShouldSetParams.
 */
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

                // An empty swap list leaves the materials untouched.
                if (platformParam.MaterialSwaps.Length > 0)
                {
                    // The array starts as a copy of the current materials, so any slot without a
                    // swap keeps its previous one.
                    Material[] materials = renderer.sharedMaterials;

                    foreach (var materialSwap in platformParam.MaterialSwaps)
                    {
                        // A null Material in a swap empties that slot, and later swaps to the same
                        // index win.
                        materials[materialSwap.MaterialIndex] = materialSwap.Material;
                    }

                    // Changes reach the renderer only when the edited array is assigned back, and
                    // using sharedMaterials avoids creating per-renderer material instances.
                    renderer.sharedMaterials = materials;
                }
            }
        }
    }
}

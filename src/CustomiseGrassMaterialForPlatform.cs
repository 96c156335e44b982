/*
 * Applies per-platform shader int and float values to the grass renderer's material instances once
 * that renderer has finished initialising. Start runs as a coroutine, so it can wait frame by
 * frame on GrassPointCloudRenderer.DoneInit before it reads MaterialInstance or
 * ExtraMeshMaterialInstances. For each platform entry accepted by ShouldSetParams, the int list
 * and then the float list are written into the material picked by the GrassMaterial selector.
 * Entries are processed in array order, so a later matching entry overwrites the same parameter.
 */
using UnityEngine;
using System.Collections;

public class CustomiseGrassMaterialForPlatform : CustomiseForPlatform
{
    /// <summary>
    /// Selects the target material: Main maps to MaterialInstance, while Extra0 and Extra1 map to
    /// slots 0 and 1 of ExtraMeshMaterialInstances.
    /// </summary>
    public enum GrassMaterial
    {
        Main,
        Extra0,
        Extra1
    }

    [System.Serializable]
    public class PlatformParamsData
    {
        [System.Serializable]
        public class MaterialInt
        {
            public GrassMaterial GrassMaterial;
            public string ParamName;
            public int Value;
        }

        [System.Serializable]
        public class MaterialFloat
        {
            public GrassMaterial GrassMaterial;
            public string ParamName;
            public float Value;
        }

        public Platform Platform;
        public MaterialInt[] IntParams;
        public MaterialFloat[] FloatParams;
    }

    public PlatformParamsData[] PlatformParams;

    IEnumerator Start()
    {
        GrassPointCloudRenderer grass = GetComponent<GrassPointCloudRenderer>();

        // Yielding null resumes on the next frame, so the material instances are only read after
        // the renderer reports DoneInit.
        while (!grass.DoneInit)
            yield return null;

        foreach (var platformParam in PlatformParams)
        {
            if (ShouldSetParams(platformParam.Platform))
            {
                foreach (var materialInt in platformParam.IntParams)
                {
                    Material material = null;

                    switch (materialInt.GrassMaterial)
                    {
                        case GrassMaterial.Main:
                            material = grass.MaterialInstance;
                            break;
                        case GrassMaterial.Extra0:
                            material = grass.ExtraMeshMaterialInstances[0];
                            break;
                        case GrassMaterial.Extra1:
                            material = grass.ExtraMeshMaterialInstances[1];
                            break;
                    }

                    // Unity's object truth test skips a null or destroyed material, so an enum
                    // value with no case, or an empty slot, sets nothing.
                    if (material)
                        material.SetInt(materialInt.ParamName, materialInt.Value);
                }
                foreach (var materialFloat in platformParam.FloatParams)
                {
                    Material material = null;

                    switch (materialFloat.GrassMaterial)
                    {
                        case GrassMaterial.Main:
                            material = grass.MaterialInstance;
                            break;
                        case GrassMaterial.Extra0:
                            material = grass.ExtraMeshMaterialInstances[0];
                            break;
                        case GrassMaterial.Extra1:
                            material = grass.ExtraMeshMaterialInstances[1];
                            break;
                    }

                    if (material)
                        material.SetFloat(materialFloat.ParamName, materialFloat.Value);
                }
            }
        }
    }
}

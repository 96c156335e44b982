/*
 * In Awake, writes per-platform shader int and float values into this object's Renderer materials,
 * addressed by material slot index, for each platform entry accepted by ShouldSetParams.
 */
using UnityEngine;

public class CustomiseMaterialForPlatform : CustomiseForPlatform
{
    [System.Serializable]
    public class PlatformParamsData
    {
        [System.Serializable]
        public class MaterialInt
        {
            /// <summary>
            /// Zero-based slot in the renderer's materials array.
            /// </summary>
            public int MaterialIndex;
            public string ParamName;
            public int Value;
        }
        [System.Serializable]
        public class MaterialFloat
        {
            public int MaterialIndex;
            public string ParamName;
            public float Value;
        }

        public Platform Platform;
        public MaterialInt[] IntParams;
        public MaterialFloat[] FloatParams;
    }

    public PlatformParamsData[] PlatformParams;

    void Awake()
    {
        foreach (var platformParam in PlatformParams)
        {
            if (ShouldSetParams(platformParam.Platform))
            {
                Renderer renderer = GetComponent<Renderer>();

                foreach (var materialInt in platformParam.IntParams)
                {
                    // Renderer.materials returns per-renderer material instances, so these values
                    // change only this renderer and not the shared material assets. The array is
                    // fetched again on each access.
                    renderer.materials[materialInt.MaterialIndex].SetInt(materialInt.ParamName, materialInt.Value);
                }
                foreach (var materialFloat in platformParam.FloatParams)
                {
                    renderer.materials[materialFloat.MaterialIndex].SetFloat(materialFloat.ParamName, materialFloat.Value);
                }
            }
        }
    }
}

// Stand-in for Unity Standard Assets' image effects (UnityStandardAssets.ImageEffects): PostEffectsBase, BlurOptimized
// and GlobalFog. They keep the values the game sets and draw nothing (BlurOptimized passes its source through).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour
    {
    }

    public class BlurOptimized : PostEffectsBase
    {
        public enum BlurType { StandardGauss = 0, SgxGauss = 1 }

        [Range(0, 2)] public int downsample = 1;
        [Range(0.0f, 10.0f)] public float blurSize = 3.0f;
        [Range(1, 4)] public int blurIterations = 2;
        public BlurType blurType = BlurType.StandardGauss;
        public Shader blurShader;

        public void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination);
        }
    }

    public class GlobalFog : PostEffectsBase
    {
        public bool distanceFog = true;
        public bool excludeFarPixels = true;
        public bool useRadialDistance;
        public bool heightFog = true;
        public float height = 1.0f;
        [Range(0.001f, 10.0f)] public float heightDensity = 2.0f;
        public float startDistance;
    }
}

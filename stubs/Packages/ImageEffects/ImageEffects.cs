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
        public Shader blurShader;

        public void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination);
        }
    }

    public class GlobalFog : PostEffectsBase
    {
        public float height = 1.0f;
        [Range(0.001f, 10.0f)] public float heightDensity = 2.0f;
    }
}

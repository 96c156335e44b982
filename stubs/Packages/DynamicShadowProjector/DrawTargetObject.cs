// Stand-in for the Dynamic Shadow Projector package (DynamicShadowProjector.DrawTargetObject and its
// ShadowTextureRenderer): components the game enables, disables and marks dirty; nothing is drawn.
using UnityEngine;

namespace DynamicShadowProjector
{
    public class ShadowTextureRenderer : MonoBehaviour
    {
    }

    public class DrawTargetObject : MonoBehaviour
    {
        private ShadowTextureRenderer _shadowRenderer;

        public int CommandBufferDirtyCount { get; private set; }

        public ShadowTextureRenderer ShadowRenderer
        {
            get
            {
                if (_shadowRenderer == null) _shadowRenderer = GetComponent<ShadowTextureRenderer>();
                if (_shadowRenderer == null) _shadowRenderer = gameObject.AddComponent<ShadowTextureRenderer>();
                return _shadowRenderer;
            }
        }

        public void SetCommandBufferDirty() { CommandBufferDirtyCount++; }
    }
}

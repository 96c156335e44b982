// Stand-in for the Coffee.UIExtensions UI effect components (UIEffect, UIDissolve, UITransitionEffect), written from the game's callers.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Coffee.UIExtensions
{
    public enum EffectMode { None = 0, Grayscale = 1, Sepia = 2, Nega = 3, Pixel = 4 }
    public enum ColorMode { Multiply = 0, Fill = 1, Add = 2, Subtract = 3 }
    public enum BlurMode { None = 0, FastBlur = 1, MediumBlur = 2, DetailBlur = 3 }
    public enum EffectArea { RectTransform, Fit, Character }

    // Base of the effects: keeps effectFactor, and plays it from 0 to 1 (or back) over duration seconds
    // (scaled or unscaled time), optionally looping; the drawing itself is not done.
    [RequireComponent(typeof(Graphic))]
    [DisallowMultipleComponent]
    public abstract class UIEffectBase : BaseMeshEffect
    {
        [SerializeField] [Range(0, 1)] protected float m_EffectFactor = 1f;
        [SerializeField] protected float m_Duration = 1f;
        [SerializeField] protected float m_Delay;
        [SerializeField] protected bool m_Loop;
        [SerializeField] protected float m_LoopDelay;
        [SerializeField] protected AnimatorUpdateMode m_UpdateMode = AnimatorUpdateMode.Normal;
        [SerializeField] protected bool m_PlayOnEnable;
        [NonSerialized] private bool m_Playing, m_Reverse;
        [NonSerialized] private float m_Time;

        public virtual float effectFactor { get => m_EffectFactor; set { m_EffectFactor = Mathf.Clamp01(value); if (graphic != null) graphic.SetVerticesDirty(); } }
        public float duration { get => m_Duration; set => m_Duration = Mathf.Max(value, 0.1f); }
        public float delay { get => m_Delay; set => m_Delay = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float loopDelay { get => m_LoopDelay; set => m_LoopDelay = Mathf.Max(value, 0); }
        public AnimatorUpdateMode updateMode { get => m_UpdateMode; set => m_UpdateMode = value; }
        public bool play { get => m_Playing; set { if (value) Play(); else Stop(); } }
        public bool isPlaying => m_Playing;
        public virtual Material effectMaterial => graphic != null ? graphic.material : null;

        public void Play(bool reset = true) => Begin(false, reset);
        public void Stop(bool reset = true)
        {
            m_Playing = false;
            if (reset) { m_Time = 0f; effectFactor = m_Reverse ? 1f : 0f; }
        }

        protected void Begin(bool reverse, bool reset)
        {
            m_Reverse = reverse;
            if (reset) { m_Time = 0f; effectFactor = reverse ? 1f : 0f; }
            m_Playing = true;
        }

        protected override void OnEnable() { base.OnEnable(); if (m_PlayOnEnable) Play(); }
        protected override void OnDisable() { m_Playing = false; base.OnDisable(); }

        protected virtual void Update()
        {
            if (!m_Playing) return;
            m_Time += m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            float d = Mathf.Max(m_Duration, 0.0001f);
            float t = (m_Time - m_Delay) / d;
            if (m_Loop)
            {
                float cycle = d + m_LoopDelay;
                t = Mathf.Clamp01(Mathf.Repeat(Mathf.Max(0f, m_Time - m_Delay), cycle) / d);
            }
            else if (t >= 1f) { t = 1f; m_Playing = false; }
            t = Mathf.Clamp01(t);
            effectFactor = m_Reverse ? 1f - t : t;
        }

        public override void ModifyMesh(VertexHelper vh) { }
    }

    public class UIEffect : UIEffectBase
    {
        [SerializeField] [Range(0, 1)] private float m_ColorFactor = 1f;
        [SerializeField] [Range(0, 1)] private float m_BlurFactor = 1f;
        [SerializeField] private EffectMode m_EffectMode;
        [SerializeField] private ColorMode m_ColorMode;
        [SerializeField] private BlurMode m_BlurMode;
        [SerializeField] private bool m_AdvancedBlur;
        [SerializeField] private Color m_EffectColor = Color.white;
        public float colorFactor { get => m_ColorFactor; set => m_ColorFactor = Mathf.Clamp01(value); }
        public float blurFactor { get => m_BlurFactor; set => m_BlurFactor = Mathf.Clamp(value, 0, 2); }
        public EffectMode effectMode { get => m_EffectMode; set => m_EffectMode = value; }
        public ColorMode colorMode { get => m_ColorMode; set => m_ColorMode = value; }
        public BlurMode blurMode { get => m_BlurMode; set => m_BlurMode = value; }
        public bool advancedBlur { get => m_AdvancedBlur; set => m_AdvancedBlur = value; }
        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
    }

    // Dissolve: Play() runs effectFactor from 0 (shown) to 1 (dissolved).
    public class UIDissolve : UIEffectBase
    {
        [SerializeField] [Range(0, 1)] private float m_Width = 0.5f;
        [SerializeField] [Range(0, 1)] private float m_Softness = 0.5f;
        [SerializeField] private Color m_Color = new Color(0.0f, 0.25f, 1.0f);
        [SerializeField] private ColorMode m_ColorMode = ColorMode.Add;
        [SerializeField] private Texture m_NoiseTexture;
        [SerializeField] private EffectArea m_EffectArea;
        [SerializeField] private bool m_KeepAspectRatio;
        public UIDissolve() { m_EffectFactor = 0.5f; }
        public float width { get => m_Width; set => m_Width = Mathf.Clamp01(value); }
        public float softness { get => m_Softness; set => m_Softness = Mathf.Clamp01(value); }
        public Color color { get => m_Color; set => m_Color = value; }
        public ColorMode colorMode { get => m_ColorMode; set => m_ColorMode = value; }
        public Texture noiseTexture { get => m_NoiseTexture; set => m_NoiseTexture = value; }
        public EffectArea effectArea { get => m_EffectArea; set => m_EffectArea = value; }
        public bool keepAspectRatio { get => m_KeepAspectRatio; set => m_KeepAspectRatio = value; }
    }

    // Transition: Show() runs effectFactor from 0 (hidden) to 1 (shown), Hide() from 1 back to 0.
    public class UITransitionEffect : UIEffectBase
    {
        public enum EffectMode { Fade = 1, Cutoff = 2, Dissolve = 3 }
        [SerializeField] private EffectMode m_EffectMode = EffectMode.Cutoff;
        [SerializeField] private Texture m_TransitionTexture;
        [SerializeField] private EffectArea m_EffectArea;
        [SerializeField] private bool m_KeepAspectRatio;
        [SerializeField] [Range(0, 1)] private float m_DissolveWidth = 0.5f;
        [SerializeField] [Range(0, 1)] private float m_DissolveSoftness = 0.5f;
        [SerializeField] private Color m_DissolveColor = new Color(0.0f, 0.25f, 1.0f);
        [SerializeField] private bool m_PassRayOnHidden;
        public EffectMode effectMode { get => m_EffectMode; set => m_EffectMode = value; }
        public Texture transitionTexture { get => m_TransitionTexture; set => m_TransitionTexture = value; }
        public EffectArea effectArea { get => m_EffectArea; set => m_EffectArea = value; }
        public bool keepAspectRatio { get => m_KeepAspectRatio; set => m_KeepAspectRatio = value; }
        public float dissolveWidth { get => m_DissolveWidth; set => m_DissolveWidth = Mathf.Clamp01(value); }
        public float dissolveSoftness { get => m_DissolveSoftness; set => m_DissolveSoftness = Mathf.Clamp01(value); }
        public Color dissolveColor { get => m_DissolveColor; set => m_DissolveColor = value; }
        public bool passRayOnHidden { get => m_PassRayOnHidden; set => m_PassRayOnHidden = value; }
        public void Show(bool reset = true) => Begin(false, reset);
        public void Hide(bool reset = true) => Begin(true, reset);
    }
}

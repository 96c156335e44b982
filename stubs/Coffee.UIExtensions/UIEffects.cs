// Stand-in for the Coffee.UIExtensions UI effect components (UIEffect, UIDissolve, UITransitionEffect), written from the game's callers.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Coffee.UIExtensions
{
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
    }

    // Dissolve: Play() runs effectFactor from 0 (shown) to 1 (dissolved).
    public class UIDissolve : UIEffectBase
    {
        public UIDissolve() { m_EffectFactor = 0.5f; }
    }

    // Transition: Show() runs effectFactor from 0 (hidden) to 1 (shown), Hide() from 1 back to 0.
    public class UITransitionEffect : UIEffectBase
    {
        public void Show(bool reset = true) => Begin(false, reset);
    }
}

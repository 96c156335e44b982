// Stand-in for post-processing stack v2 (namespace UnityEngine.Rendering.PostProcessing: layer, volume, profile, effect settings and parameter overrides, values kept, nothing drawn), written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public abstract class ParameterOverride
    {
        public bool overrideState;
        internal abstract object Boxed { get; }
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;
        public ParameterOverride() : this(default(T), false) { }
        public ParameterOverride(T value) : this(value, false) { }
        public ParameterOverride(T value, bool overrideState) { this.value = value; this.overrideState = overrideState; }
        internal override object Boxed => value;
        public void Override(T x) { overrideState = true; value = x; }
        public virtual void Interp(T from, T to, float t) => value = t > 0f ? to : from;
        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { public override void Interp(float from, float to, float t) => value = from + (to - from) * t; }
    [Serializable] public sealed class IntParameter : ParameterOverride<int> { public override void Interp(int from, int to, float t) => value = (int)(from + (to - from) * t); }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class ColorParameter : ParameterOverride<Color> { public override void Interp(Color from, Color to, float t) => value = Color.Lerp(from, to, t); }
    [Serializable] public sealed class Vector2Parameter : ParameterOverride<Vector2> { }
    [Serializable] public sealed class Vector3Parameter : ParameterOverride<Vector3> { }
    [Serializable] public sealed class Vector4Parameter : ParameterOverride<Vector4> { }
    [Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { }

    public enum KernelSize { Small, Medium, Large, VeryLarge }
    [Serializable] public sealed class KernelSizeParameter : ParameterOverride<KernelSize> { }

    public sealed class PostProcessRenderContext
    {
        public Camera camera { get; set; }
    }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { value = false };
        public virtual bool IsEnabledAndSupported(PostProcessRenderContext context) => enabled.value;
        public void SetAllOverridesTo(bool state, bool excludeEnabled = true)
        {
            foreach (var f in GetType().GetFields())
                if (f.GetValue(this) is ParameterOverride p && !(excludeEnabled && ReferenceEquals(p, enabled))) p.overrideState = state;
        }
    }

    [Serializable]
    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter threshold = new FloatParameter { value = 1f };
        public FloatParameter softKnee = new FloatParameter { value = 0.5f };
        public FloatParameter clamp = new FloatParameter { value = 65472f };
        public FloatParameter diffusion = new FloatParameter { value = 7f };
        public FloatParameter anamorphicRatio = new FloatParameter { value = 0f };
        public ColorParameter color = new ColorParameter { value = new Color(1, 1, 1, 1) };
        public BoolParameter fastMode = new BoolParameter { value = false };
        public TextureParameter dirtTexture = new TextureParameter { value = null };
        public FloatParameter dirtIntensity = new FloatParameter { value = 0f };
        public override bool IsEnabledAndSupported(PostProcessRenderContext context) => enabled.value && intensity.value > 0f;
    }

    [Serializable]
    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter { value = 10f };
        public FloatParameter aperture = new FloatParameter { value = 5.6f };
        public FloatParameter focalLength = new FloatParameter { value = 50f };
        public KernelSizeParameter kernelSize = new KernelSizeParameter { value = KernelSize.Medium };
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        [NonSerialized] public bool isDirty = true;

        /// <summary>
        /// The game's profile assets hold the effects it reads; a profile standing in for an absent asset therefore
        /// answers TryGetSettings/GetSetting for a missing effect by adding it with its defaults. Set false for
        /// Unity's plain "not found".
        /// </summary>
        [NonSerialized] public bool AddMissingSettingsOnGet = true;

        public T AddSettings<T>() where T : PostProcessEffectSettings => (T)AddSettings(typeof(T));
        public PostProcessEffectSettings AddSettings(Type type)
        {
            if (HasSettings(type)) throw new InvalidOperationException("Effect already exists in the stack");
            var effect = (PostProcessEffectSettings)CreateInstance(type);
            effect.hideFlags = HideFlags.HideInInspector | HideFlags.HideInHierarchy;
            effect.name = type.Name;
            effect.enabled.value = true;
            settings.Add(effect);
            isDirty = true;
            return effect;
        }
        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect)
        {
            if (HasSettings(effect.GetType())) throw new InvalidOperationException("Effect already exists in the stack");
            settings.Add(effect); isDirty = true; return effect;
        }
        public void RemoveSettings<T>() where T : PostProcessEffectSettings => RemoveSettings(typeof(T));
        public void RemoveSettings(Type type)
        {
            int i = settings.FindIndex(s => s != null && s.GetType() == type);
            if (i < 0) throw new InvalidOperationException("Effect doesn't exist in the profile");
            settings.RemoveAt(i); isDirty = true;
        }
        public bool HasSettings<T>() where T : PostProcessEffectSettings => HasSettings(typeof(T));
        public bool HasSettings(Type type) => settings.Exists(s => s != null && s.GetType() == type);
        public T GetSetting<T>() where T : PostProcessEffectSettings { TryGetSettings(out T t); return t; }
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (var s in settings) if (s is T t && s.GetType() == typeof(T)) { outSetting = t; return true; }
            if (AddMissingSettingsOnGet) { outSetting = AddSettings<T>(); return true; }
            outSetting = null;
            return false;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal;
        public float blendDistance;
        public float weight = 1f;
        public float priority;
        PostProcessProfile m_Instance;
        /// <summary>Like Unity: the first read copies the shared profile and the volume then uses the copy.</summary>
        public PostProcessProfile profile
        {
            get
            {
                if (m_Instance == null && sharedProfile != null)
                {
                    m_Instance = ScriptableObject.CreateInstance<PostProcessProfile>();
                    m_Instance.name = sharedProfile.name;
                    foreach (var s in sharedProfile.settings) if (s != null) m_Instance.settings.Add(Instantiate(s));
                    m_Instance.AddMissingSettingsOnGet = sharedProfile.AddMissingSettingsOnGet;
                }
                return m_Instance ?? sharedProfile;
            }
            set => m_Instance = value;
        }
        public bool HasInstantiatedProfile() => m_Instance != null;
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }
        public Transform volumeTrigger;
        public LayerMask volumeLayer;
        public bool stopNaNPropagation = true;
        public bool finalBlitToCameraTarget;
        public Antialiasing antialiasingMode = Antialiasing.None;
        public bool breakBeforeColorGrading;
        public void ResetHistory() { }
        public void Init(object resources) { }
    }
}

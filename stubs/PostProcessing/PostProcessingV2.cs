// Stand-in for post-processing stack v2 (namespace UnityEngine.Rendering.PostProcessing: layer, volume, profile, effect settings and parameter overrides, values kept, nothing drawn), written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public abstract class ParameterOverride
    {
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;
        public ParameterOverride() : this(default(T), false) { }
        /// <summary>
        /// overrideState is ignored here. In the stack, the constructor stores it in a public
        /// overrideState field, which this class does not have.
        /// </summary>
        public ParameterOverride(T value, bool overrideState) { this.value = value; }
        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { value = false };
    }

    [Serializable]
    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter threshold = new FloatParameter { value = 1f };
        public BoolParameter fastMode = new BoolParameter { value = false };
    }

    [Serializable]
    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter { value = 10f };
        public FloatParameter aperture = new FloatParameter { value = 5.6f };
        public FloatParameter focalLength = new FloatParameter { value = 50f };
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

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
            return effect;
        }
        public bool HasSettings(Type type) => settings.Exists(s => s != null && s.GetType() == type);
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (var s in settings) if (s is T t && s.GetType() == typeof(T)) { outSetting = t; return true; }
            if (AddMissingSettingsOnGet) { outSetting = AddSettings<T>(); return true; }
            outSetting = null;
            return false;
        }
    }

    /// <summary>
    /// Nothing is blended or drawn from this volume, unlike the stack's volume. It only hands out
    /// its profile.
    /// </summary>
    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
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
    }

    /// <summary>
    /// Unlike the stack's layer, this one renders nothing and holds only the antialiasing mode.
    /// </summary>
    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }
        public Antialiasing antialiasingMode = Antialiasing.None;
    }
}

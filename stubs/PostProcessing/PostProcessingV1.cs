// Stand-in for post-processing stack v1 (namespace UnityEngine.PostProcessing: behaviour, profile and effect models, values kept, nothing drawn), written from the game's callers.
using System;

namespace UnityEngine.PostProcessing
{
    [Serializable]
    public abstract class PostProcessingModel
    {
        [SerializeField] bool m_Enabled;
        public bool enabled { get => m_Enabled; set { if (m_Enabled == value) return; m_Enabled = value; OnValidate(); } }
        public abstract void Reset();
        public virtual void OnValidate() { }
    }

    [Serializable]
    public class BloomModel : PostProcessingModel
    {
        [Serializable]
        public struct BloomSettings
        {
            public float intensity, threshold, radius;
            public static BloomSettings defaultSettings => new BloomSettings { intensity = 0.5f, threshold = 1.1f, radius = 4f };
        }
        [Serializable]
        public struct Settings
        {
            public BloomSettings bloom;
            public static Settings defaultSettings => new Settings { bloom = BloomSettings.defaultSettings };
        }
        [SerializeField] Settings m_Settings = Settings.defaultSettings;
        public Settings settings { get => m_Settings; set => m_Settings = value; }
        public override void Reset() => m_Settings = Settings.defaultSettings;
    }

    [Serializable]
    public class DepthOfFieldModel : PostProcessingModel
    {
        [Serializable]
        public struct Settings
        {
            public float focusDistance;
            public static Settings defaultSettings => new Settings { focusDistance = 10f };
        }
        [SerializeField] Settings m_Settings = Settings.defaultSettings;
        public Settings settings { get => m_Settings; set => m_Settings = value; }
        public override void Reset() => m_Settings = Settings.defaultSettings;
    }

    [Serializable]
    public class FogModel : PostProcessingModel
    {
        /// <summary>
        /// The stack's fog model has settings that Reset restores. This model and the other models
        /// below it carry none, so Reset does nothing.
        /// </summary>
        public override void Reset() { }
    }

    [Serializable]
    public class AntialiasingModel : PostProcessingModel
    {
        public override void Reset() { }
    }

    [Serializable]
    public class VignetteModel : PostProcessingModel
    {
        public override void Reset() { }
    }

    [Serializable]
    public class MotionBlurModel : PostProcessingModel
    {
        public override void Reset() { }
    }

    [Serializable]
    public class ChromaticAberrationModel : PostProcessingModel
    {
        public override void Reset() { }
    }

    [Serializable]
    public class ColorGradingModel : PostProcessingModel
    {
        public override void Reset() { }
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public FogModel fog = new FogModel();
        public AntialiasingModel antialiasing = new AntialiasingModel();
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
        public MotionBlurModel motionBlur = new MotionBlurModel();
        public BloomModel bloom = new BloomModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
        public ChromaticAberrationModel chromaticAberration = new ChromaticAberrationModel();
        public VignetteModel vignette = new VignetteModel();
    }

    /// <summary>
    /// Unlike the stack's behaviour, this one renders nothing. It only holds the profile for the
    /// game's scripts to read and change.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}

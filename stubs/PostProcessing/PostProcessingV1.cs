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
            public float intensity, threshold, softKnee, radius;
            public bool antiFlicker;
            public static BloomSettings defaultSettings => new BloomSettings { intensity = 0.5f, threshold = 1.1f, softKnee = 0.5f, radius = 4f, antiFlicker = false };
        }
        [Serializable]
        public struct LensDirtSettings
        {
            public Texture texture;
            public float intensity;
            public static LensDirtSettings defaultSettings => new LensDirtSettings { texture = null, intensity = 3f };
        }
        [Serializable]
        public struct Settings
        {
            public BloomSettings bloom;
            public LensDirtSettings lensDirt;
            public static Settings defaultSettings => new Settings { bloom = BloomSettings.defaultSettings, lensDirt = LensDirtSettings.defaultSettings };
        }
        [SerializeField] Settings m_Settings = Settings.defaultSettings;
        public Settings settings { get => m_Settings; set => m_Settings = value; }
        public override void Reset() => m_Settings = Settings.defaultSettings;
    }

    [Serializable]
    public class DepthOfFieldModel : PostProcessingModel
    {
        public enum KernelSize { Small, Medium, Large, VeryLarge }
        [Serializable]
        public struct Settings
        {
            public float focusDistance, aperture, focalLength;
            public bool useCameraFov;
            public KernelSize kernelSize;
            public static Settings defaultSettings => new Settings { focusDistance = 10f, aperture = 5.6f, focalLength = 50f, useCameraFov = false, kernelSize = KernelSize.Medium };
        }
        [SerializeField] Settings m_Settings = Settings.defaultSettings;
        public Settings settings { get => m_Settings; set => m_Settings = value; }
        public override void Reset() => m_Settings = Settings.defaultSettings;
    }

    [Serializable]
    public class FogModel : PostProcessingModel
    {
        [Serializable] public struct Settings { public bool excludeSkybox; public static Settings defaultSettings => new Settings { excludeSkybox = true }; }
        [SerializeField] Settings m_Settings = Settings.defaultSettings;
        public override void Reset() => m_Settings = Settings.defaultSettings;
    }

    [Serializable]
    public class AntialiasingModel : PostProcessingModel
    {
        public enum Method { Fxaa, Taa }
        [Serializable] public struct Settings { public Method method; public static Settings defaultSettings => new Settings { method = Method.Fxaa }; }
        [SerializeField] Settings m_Settings = Settings.defaultSettings;
        public override void Reset() => m_Settings = Settings.defaultSettings;
    }

    [Serializable]
    public class VignetteModel : PostProcessingModel
    {
        [Serializable]
        public struct Settings
        {
            public Color color; public Vector2 center; public float intensity, smoothness, roundness;
            public static Settings defaultSettings => new Settings { color = new Color(0, 0, 0, 1), center = new Vector2(0.5f, 0.5f), intensity = 0.45f, smoothness = 0.2f, roundness = 1f };
        }
        [SerializeField] Settings m_Settings = Settings.defaultSettings;
        public override void Reset() => m_Settings = Settings.defaultSettings;
    }

    [Serializable]
    public class MotionBlurModel : PostProcessingModel
    {
        [Serializable] public struct Settings { public float shutterAngle; public int sampleCount; public float frameBlending; public static Settings defaultSettings => new Settings { shutterAngle = 270f, sampleCount = 10, frameBlending = 0f }; }
        [SerializeField] Settings m_Settings = Settings.defaultSettings;
        public override void Reset() => m_Settings = Settings.defaultSettings;
    }

    [Serializable]
    public class ChromaticAberrationModel : PostProcessingModel
    {
        [Serializable] public struct Settings { public float intensity; public static Settings defaultSettings => new Settings { intensity = 0.1f }; }
        [SerializeField] Settings m_Settings = Settings.defaultSettings;
        public override void Reset() => m_Settings = Settings.defaultSettings;
    }

    [Serializable]
    public class ColorGradingModel : PostProcessingModel
    {
        [Serializable] public struct Settings { public float saturation, contrast; public static Settings defaultSettings => new Settings { saturation = 1f, contrast = 1f }; }
        [SerializeField] Settings m_Settings = Settings.defaultSettings;
        public override void Reset() => m_Settings = Settings.defaultSettings;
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

    [RequireComponent(typeof(Camera))]
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}

// Stand-in for UnityEngine's Graphics, GL, Gizmos, QualitySettings, RenderSettings, LightmapSettings, DynamicGI, SystemInfo and Handheld (settings kept, drawing no-ops), written from the game's callers.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static RenderTexture activeColorBuffer => RenderTexture.active;
        /// <summary>No shader runs: a plain copy carries the source's clear colour to a render-texture target.</summary>
        public static void Blit(Texture source, RenderTexture dest) => CopyClear(source, dest);
        public static void Blit(Texture source, RenderTexture dest, Material mat) => CopyClear(source, dest);
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => CopyClear(source, dest);
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) => CopyClear(source, dest);
        public static void Blit(Texture source, Material mat) { }
        public static void Blit(Texture source, Material mat, int pass) { }
        static void CopyClear(Texture source, RenderTexture dest)
        {
            if (dest != null && source is RenderTexture src) dest.ClearColor = src.ClearColor;
        }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex = 0) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation, int materialIndex) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices, MaterialPropertyBlock properties = null) { }
        public static void DrawProcedural(Material material, Bounds bounds, MeshTopology topology, int vertexCount, int instanceCount = 1) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src is RenderTexture rs && dst is RenderTexture rd) rd.ClearColor = rs.ClearColor;
            else if (src is Texture2D ts && dst is Texture2D td && ts.width == td.width && ts.height == td.height) td.SetPixels(ts.GetPixels());
        }
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        public static void SetRenderTarget(RenderTexture rt, int mipLevel) => RenderTexture.active = rt;
        public static void ClearRandomWriteTargets() { }
    }

    public static class GL
    {
        static readonly Stack<Matrix4x4> s_stack = new Stack<Matrix4x4>();
        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;
        public static bool wireframe { get; set; }
        public static bool sRGBWrite { get; set; }
        public static bool invertCulling { get; set; }
        public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1, LINE_STRIP = 2;

        public static void PushMatrix() => s_stack.Push(modelview);
        public static void PopMatrix() { if (s_stack.Count > 0) modelview = s_stack.Pop(); }
        public static void LoadIdentity() => modelview = Matrix4x4.identity;
        public static void LoadOrtho() { }
        public static void LoadPixelMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void LoadProjectionMatrix(Matrix4x4 mat) { }
        public static void MultMatrix(Matrix4x4 m) => modelview = modelview * m;
        public static void Viewport(Rect pixelRect) { }
        /// <summary>Clearing is the one drawing act that is kept: the active render texture remembers the colour.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) => Clear(clearDepth, clearColor, backgroundColor, 1f);
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            if (clearColor && RenderTexture.active != null) RenderTexture.active.ClearColor = backgroundColor;
        }
        public static void ClearWithSkybox(bool clearDepth, Camera camera) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(Color c) { }
        public static void TexCoord(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void Flush() { }
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1, 1, 1, 1);
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Texture exposure { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawMesh(Mesh mesh) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
        public static void DrawWireMesh(Mesh mesh) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
        public static void DrawGUITexture(Rect screenRect, Texture texture) { }
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
    }

    public static class QualitySettings
    {
        // The project's levels, lowest first, from QualitySettings.json under Resources; the highest is the default,
        // as the game's own quality asset names "Fantastic" its standalone default.
        [Serializable] sealed class Levels { public string[] names; }
        static readonly string[] s_names = JsonUtility.FromJson<Levels>(Resources.Load<TextAsset>("QualitySettings").text).names;
        static int s_level = s_names.Length - 1;
        public static string[] names => (string[])s_names.Clone();
        public static int GetQualityLevel() => s_level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index < 0 || index >= s_names.Length) { Debug.LogWarning("QualitySettings.SetQualityLevel: index " + index + " out of range"); return; }
            s_level = index;
        }
        public static void IncreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(Math.Min(s_level + 1, s_names.Length - 1), applyExpensiveChanges);
        public static void DecreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(Math.Max(s_level - 1, 0), applyExpensiveChanges);

        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static float shadowDistance { get; set; } = 150f;
        public static int shadowCascades { get; set; } = 4;
        public static float shadowNearPlaneOffset { get; set; } = 3f;
        public static int antiAliasing { get; set; } = 2;
        public static int vSyncCount { get; set; } = 1;
        public static float lodBias { get; set; } = 2f;
        public static int maximumLODLevel { get; set; }
        public static int masterTextureLimit { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.ForceEnable;
        public static int pixelLightCount { get; set; } = 4;
        public static bool softParticles { get; set; } = true;
        public static bool softVegetation { get; set; } = true;
        public static bool realtimeReflectionProbes { get; set; } = true;
        public static bool billboardsFaceCameraPosition { get; set; } = true;
        public static int particleRaycastBudget { get; set; } = 4096;
        public static int asyncUploadTimeSlice { get; set; } = 2;
        public static int asyncUploadBufferSize { get; set; } = 16;
        public static int maxQueuedFrames { get; set; } = 2;
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
        public static ColorSpace desiredColorSpace => ColorSpace.Linear;
    }

    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        /// <summary>Unity's ambientLight is the flat ambient colour, the same value as ambientSkyColor.</summary>
        public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static Color subtractiveShadowColor { get; set; } = new Color(0.42f, 0.478f, 0.627f, 1f);
        public static DefaultReflectionMode defaultReflectionMode { get; set; } = DefaultReflectionMode.Skybox;
        public static int defaultReflectionResolution { get; set; } = 128;
        public static int reflectionBounces { get; set; } = 1;
        public static float reflectionIntensity { get; set; } = 1f;
        public static Cubemap customReflection { get; set; }
        public static float haloStrength { get; set; } = 0.5f;
        public static float flareStrength { get; set; } = 1f;
        public static float flareFadeSpeed { get; set; } = 3f;
    }

    public enum LightmapsMode { NonDirectional = 0, CombinedDirectional = 1 }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
        public Texture2D lightmapDir { get; set; }
        public Texture2D shadowMask { get; set; }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
        public static LightmapsMode lightmapsMode { get; set; } = LightmapsMode.CombinedDirectional;
        public static Object lightProbes { get; set; }
    }

    public static class DynamicGI
    {
        public static float indirectScale { get; set; } = 1f;
        public static float updateThreshold { get; set; } = 1f;
        public static bool synchronousMode { get; set; }
        public static bool isConverged => true;
        /// <summary>Counts requests, so a caller could tell the environment lighting was refreshed.</summary>
        public static int EnvironmentUpdates { get; private set; }
        public static void UpdateEnvironment() => EnvironmentUpdates++;
        public static void SetEmissive(Renderer renderer, Color color) { }
    }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorFrequency => 0;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => Environment.MachineName;
        public static string deviceUniqueIdentifier => Environment.MachineName + "-" + Environment.UserName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "None";
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 50;
        public static bool graphicsMultiThreaded => false;
        public static int maxTextureSize => 16384;
        public static bool supportsComputeShaders => false;
        public static bool supportsInstancing => true;
        public static bool supportsShadows => true;
        public static bool supportsImageEffects => true;
        public static bool supportsRenderTextures => true;
        public static bool supportsAudio => true;
        public static bool supportsGyroscope => false;
        public static bool supportsAccelerometer => false;
        public static bool supportsVibration => false;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
        public static bool SupportsTextureFormat(TextureFormat format) => true;
    }

    public static class Handheld
    {
        public static void Vibrate() { }
        public static bool use32BitDisplayBuffer { get; set; } = true;
    }
}

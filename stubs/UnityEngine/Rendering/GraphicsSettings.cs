// Stand-in for UnityEngine's Graphics, GL, Gizmos, QualitySettings, RenderSettings and DynamicGI (settings kept, drawing no-ops), written from the game's callers.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>No shader runs: a plain copy carries the source's clear colour to a render-texture target.</summary>
        public static void Blit(Texture source, RenderTexture dest) => CopyClear(source, dest);
        public static void Blit(Texture source, Material mat) { }
        static void CopyClear(Texture source, RenderTexture dest)
        {
            if (dest != null && source is RenderTexture src) dest.ClearColor = src.ClearColor;
        }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
    }

    public static class GL
    {
        static readonly Stack<Matrix4x4> s_stack = new Stack<Matrix4x4>();
        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

        public static void PushMatrix() => s_stack.Push(modelview);
        public static void PopMatrix() { if (s_stack.Count > 0) modelview = s_stack.Pop(); }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        /// <summary>Clearing is the one drawing act that is kept: the active render texture remembers the colour.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) => Clear(clearDepth, clearColor, backgroundColor, 1f);
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            if (clearColor && RenderTexture.active != null) RenderTexture.active.ClearColor = backgroundColor;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1, 1, 1, 1);
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireMesh(Mesh mesh) { }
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

        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
        public static float shadowDistance { get; set; } = 150f;
        public static int vSyncCount { get; set; } = 1;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        /// <summary>Unity's ambientLight is the flat ambient colour, the same value as ambientSkyColor.</summary>
        public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static DefaultReflectionMode defaultReflectionMode { get; set; } = DefaultReflectionMode.Skybox;
        public static Cubemap customReflection { get; set; }
    }

    public static class DynamicGI
    {
        /// <summary>Counts requests, so a caller could tell the environment lighting was refreshed.</summary>
        public static int EnvironmentUpdates { get; private set; }
        public static void UpdateEnvironment() => EnvironmentUpdates++;
    }
}

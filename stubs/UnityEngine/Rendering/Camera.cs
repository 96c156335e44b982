// Stand-in for UnityEngine's Camera (real projection maths, nothing rendered), written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }
    public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2, CustomAxis = 3 }

    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull;
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool allowDynamicResolution { get; set; }
        public bool forceIntoRenderTexture { get; set; }
        public bool layerCullSpherical { get; set; }
        public bool clearStencilAfterLightingPass { get; set; }
        public bool usePhysicalProperties { get; set; }
        public TransparencySortMode transparencySortMode { get; set; }
        public Vector3 transparencySortAxis { get; set; } = new Vector3(0, 0, 1);
        public Vector3 velocity => Vector3.zero;
        public bool stereoEnabled => false;
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public RenderingPath actualRenderingPath => renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath;

        float[] m_LayerCullDistances = new float[32];
        public float[] layerCullDistances
        {
            get => (float[])m_LayerCullDistances.Clone();
            set { if (value == null || value.Length != 32) { Debug.LogError("Array needs to contain exactly 32 floats for layerCullDistances."); return; } m_LayerCullDistances = (float[])value.Clone(); }
        }

        // ---- viewport ----
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        public Rect rect { get => m_Rect; set => m_Rect = value; }

        int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public Rect pixelRect
        {
            get
            {
                float w = TargetWidth, h = TargetHeight;
                float x0 = Mathf.Clamp01(m_Rect.xMin), y0 = Mathf.Clamp01(m_Rect.yMin);
                float x1 = Mathf.Clamp01(m_Rect.xMax), y1 = Mathf.Clamp01(m_Rect.yMax);
                return new Rect(x0 * w, y0 * h, Math.Max(0f, x1 - x0) * w, Math.Max(0f, y1 - y0) * h);
            }
            set
            {
                float w = Math.Max(1, TargetWidth), h = Math.Max(1, TargetHeight);
                m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }
        public int pixelWidth => (int)Math.Round(pixelRect.width);
        public int pixelHeight => (int)Math.Round(pixelRect.height);
        public int scaledPixelWidth => pixelWidth;
        public int scaledPixelHeight => pixelHeight;

        float? m_Aspect;
        public float aspect
        {
            get { if (m_Aspect.HasValue) return m_Aspect.Value; var r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; }
            set => m_Aspect = value;
        }
        public void ResetAspect() => m_Aspect = null;

        // ---- matrices ----
        Matrix4x4? m_WorldToCamera, m_Projection;

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (m_WorldToCamera.HasValue) return m_WorldToCamera.Value;
                var t = transform;
                if (t == null) return Matrix4x4.Scale(new Vector3(1f, 1f, -1f));
                // Camera space is right-handed and looks down -Z, as in Unity (and OpenGL).
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(t.position, t.rotation, Vector3.one).inverse;
            }
            set => m_WorldToCamera = value;
        }
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        public void ResetWorldToCameraMatrix() => m_WorldToCamera = null;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue) return m_Projection.Value;
                float a = aspect;
                if (orthographic)
                {
                    float s = orthographicSize;
                    return Matrix4x4.Ortho(-s * a, s * a, -s, s, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, a, nearClipPlane, farClipPlane);
            }
            set => m_Projection = value;
        }
        public Matrix4x4 nonJitteredProjectionMatrix { get => projectionMatrix; set => projectionMatrix = value; }
        public bool useJitteredProjectionMatrixForTransparentRendering { get; set; } = true;
        public void ResetProjectionMatrix() => m_Projection = null;
        public Matrix4x4 previousViewProjectionMatrix => projectionMatrix * worldToCameraMatrix;
        public Matrix4x4 cullingMatrix { get => projectionMatrix * worldToCameraMatrix; set { } }
        public void ResetCullingMatrix() { }

        // ---- conversions ----
        public Vector3 WorldToViewportPoint(Vector3 position) => WorldToViewportPoint(position, MonoOrStereoscopicEye.Mono);
        public Vector3 WorldToViewportPoint(Vector3 position, MonoOrStereoscopicEye eye)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w == 0f ? 1e-7f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 WorldToScreenPoint(Vector3 position, MonoOrStereoscopicEye eye) => WorldToScreenPoint(position);

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }

        /// <summary>The point at viewport (x, y) that lies position.z world units in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position) => CameraToWorld(ViewportToCameraSpace(position.x, position.y, position.z));
        public Vector3 ViewportToWorldPoint(Vector3 position, MonoOrStereoscopicEye eye) => ViewportToWorldPoint(position);
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position, MonoOrStereoscopicEye eye) => ScreenToWorldPoint(position);

        Vector3 CameraToWorld(Vector3 view) => cameraToWorldMatrix.MultiplyPoint3x4(view);

        Vector3 ViewportToCameraSpace(float vx, float vy, float dist)
        {
            float nx = vx * 2f - 1f, ny = vy * 2f - 1f;
            Matrix4x4 inv = projectionMatrix.inverse;
            Vector3 pn = inv.MultiplyPoint(new Vector3(nx, ny, -1f));
            Vector3 pf = inv.MultiplyPoint(new Vector3(nx, ny, 1f));
            float dz = pf.z - pn.z;
            float t = Math.Abs(dz) < 1e-12f ? 0f : (-dist - pn.z) / dz;
            return pn + (pf - pn) * t;
        }

        public Ray ViewportPointToRay(Vector3 position) => ViewportPointToRay(position, MonoOrStereoscopicEye.Mono);
        public Ray ViewportPointToRay(Vector3 position, MonoOrStereoscopicEye eye)
        {
            Vector3 a = CameraToWorld(ViewportToCameraSpace(position.x, position.y, nearClipPlane));
            Vector3 b = CameraToWorld(ViewportToCameraSpace(position.x, position.y, farClipPlane));
            return new Ray(a, (b - a).normalized);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
        public Ray ScreenPointToRay(Vector3 position, MonoOrStereoscopicEye eye) => ScreenPointToRay(position);

        /// <summary>Corners in camera (local) space, +Z forward, order bottom-left, top-left, top-right, bottom-right.</summary>
        public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners)
        {
            if (outCorners == null || outCorners.Length < 4) throw new ArgumentException("outCorners minimum size is 4");
            float[,] uv = { { viewport.xMin, viewport.yMin }, { viewport.xMin, viewport.yMax }, { viewport.xMax, viewport.yMax }, { viewport.xMax, viewport.yMin } };
            for (int i = 0; i < 4; i++)
            {
                var p = ViewportToCameraSpace(uv[i, 0], uv[i, 1], z);
                outCorners[i] = new Vector3(p.x, p.y, -p.z);
            }
        }

        // ---- registry ----
        public static Camera main
        {
            get
            {
                foreach (var c in Live()) if (c.CompareTagSafe("MainCamera")) return c;
                return null;
            }
        }
        public static Camera current { get; private set; }
        public static Camera[] allCameras => Live().ToArray();
        public static int allCamerasCount => Live().Count;
        public static int GetAllCameras(Camera[] cameras)
        {
            var l = Live();
            int n = Math.Min(cameras?.Length ?? 0, l.Count);
            for (int i = 0; i < n; i++) cameras[i] = l[i];
            return n;
        }

        bool CompareTagSafe(string t) { try { return gameObject != null && gameObject.CompareTag(t); } catch { return false; } }

        static List<Camera> Live()
        {
            var r = new List<Camera>();
            foreach (var c in FindObjectsOfType<Camera>())
                if (c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy) r.Add(c);
            // Unity lists cameras by depth.
            r.Sort((a, b) => a.depth.CompareTo(b.depth));
            return r;
        }

        /// <summary>Nothing is drawn; the render callbacks run so code that hooks them goes on.</summary>
        public void Render()
        {
            var prev = current;
            current = this;
            try { onPreCull?.Invoke(this); onPreRender?.Invoke(this); onPostRender?.Invoke(this); }
            finally { current = prev; }
        }
        public void RenderWithShader(Shader shader, string replacementTag) => Render();
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void ResetReplacementShader() { }
        public bool RenderToCubemap(Cubemap cubemap) => cubemap != null;
        public bool RenderToCubemap(RenderTexture cubemap) => cubemap != null;
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; depth = other.depth; cullingMask = other.cullingMask;
            eventMask = other.eventMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; targetTexture = other.targetTexture;
            depthTextureMode = other.depthTextureMode; useOcclusionCulling = other.useOcclusionCulling; allowHDR = other.allowHDR;
            allowMSAA = other.allowMSAA; m_Rect = other.m_Rect; m_Aspect = other.m_Aspect; m_LayerCullDistances = (float[])other.m_LayerCullDistances.Clone();
            if (other.transform != null && transform != null) { transform.position = other.transform.position; transform.rotation = other.transform.rotation; }
        }
    }

    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
}

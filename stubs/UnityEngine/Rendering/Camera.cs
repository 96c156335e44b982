// Stand-in for UnityEngine's Camera (real projection maths, nothing rendered), written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;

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

        float? m_Aspect;
        public float aspect
        {
            get { if (m_Aspect.HasValue) return m_Aspect.Value; var r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; }
            set => m_Aspect = value;
        }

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

        // ---- conversions ----
        public Vector3 WorldToViewportPoint(Vector3 position) => WorldToViewportPoint(position, MonoOrStereoscopicEye.Mono);
        /// <summary>
        /// The eye argument is ignored, so Left and Right give the same point as Mono; Unity uses
        /// that eye's stereo view and projection matrices when stereo rendering is active.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position, MonoOrStereoscopicEye eye)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w == 0f ? 1e-7f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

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
        /// <summary>
        /// As in WorldToViewportPoint, the eye is ignored here and every eye gets the mono ray,
        /// unlike Unity under active stereo rendering.
        /// </summary>
        public Ray ViewportPointToRay(Vector3 position, MonoOrStereoscopicEye eye)
        {
            Vector3 a = CameraToWorld(ViewportToCameraSpace(position.x, position.y, nearClipPlane));
            Vector3 b = CameraToWorld(ViewportToCameraSpace(position.x, position.y, farClipPlane));
            return new Ray(a, (b - a).normalized);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        // ---- registry ----
        public static Camera main
        {
            get
            {
                foreach (var c in Live()) if (c.CompareTagSafe("MainCamera")) return c;
                return null;
            }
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
    }
}

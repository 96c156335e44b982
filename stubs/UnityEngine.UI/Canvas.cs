// Stand-in for UnityEngine's Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility (UI module), written from the game's callers.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    // A root canvas in a screen-space mode drives its RectTransform as Unity does: screen-sized (divided by
    // scaleFactor), centred on the screen (overlay: world units are screen pixels) or in front of its camera.
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;
        internal static void FireWillRender() => willRenderCanvases?.Invoke();

        internal static readonly List<Canvas> s_All = new List<Canvas>();
        public Canvas() { Register(this); }
        internal static void Register(Canvas c) { if (c != null && !s_All.Contains(c)) s_All.Add(c); }

        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private float m_PlaneDistance = 100f;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private float m_ReferencePixelsPerUnit = 100f;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }

        public float scaleFactor
        {
            get => isRootCanvas ? m_ScaleFactor : rootCanvas.scaleFactor;
            set { if (value > 0f) m_ScaleFactor = value; }
        }

        public Canvas parentCanvas
        {
            get
            {
                if (gameObject == null) return null;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    foreach (Canvas c in t.GetComponents<Canvas>())
                        if (c != null && c.enabled) return c;
                return null;
            }
        }
        public bool isRootCanvas => parentCanvas == null;
        public Canvas rootCanvas
        {
            get
            {
                Canvas c = this;
                for (Canvas p = parentCanvas; p != null; p = p.parentCanvas) c = p;
                return c;
            }
        }

        public static void ForceUpdateCanvases() => UICanvasUpdate.Run();

        // Places, sizes and scales a root screen-space canvas from the screen, its scale factor and camera.
        internal void UpdateRootRect()
        {
            if (this == null || gameObject == null || !isRootCanvas) return;
            if (m_RenderMode == RenderMode.WorldSpace) return;
            RectTransform rt = transform as RectTransform;
            if (rt == null) return;
            float w = Screen.width, h = Screen.height;
            if (w <= 0f || h <= 0f) return;
            float s = m_ScaleFactor > 0f ? m_ScaleFactor : 1f;
            if (rt.parent == null)
            {
                // A parentless root canvas is driven by RectTransform itself (screen rect at scale 1).
                if (m_RenderMode == RenderMode.ScreenSpaceOverlay || m_Camera == null) rt.rotation = Quaternion.identity;
                rt.localScale = Vector3.one;
                return;
            }
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(w / s, h / s);
            Camera cam = m_RenderMode == RenderMode.ScreenSpaceCamera ? m_Camera : null;
            if (cam == null)
            {
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(w * 0.5f, h * 0.5f, 0f);
                rt.localScale = new Vector3(s, s, s);
            }
            else
            {
                Transform ct = cam.transform;
                float d = m_PlaneDistance;
                float worldHeight = cam.orthographic ? 2f * cam.orthographicSize : 2f * d * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                float k = worldHeight / h * s;
                rt.rotation = ct.rotation;
                rt.position = ct.position + ct.forward * d;
                rt.localScale = new Vector3(k, k, k);
            }
        }
    }

    // Alpha, interactable and raycast blocking for a UI subtree; Selectable reads interactable up the parents.
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
    }

    // Keeps the colour and alpha the UI would draw with; nothing is drawn.
    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        private Texture m_Texture;
        private Mesh m_Mesh;

        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
        public void Clear() { m_Mesh = null; m_Texture = null; }
    }

    // Screen/world/local conversions with the RectTransform's world placement and the camera (null camera:
    // screen space, where world x,y are screen pixels).
    public static class RectTransformUtility
    {
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0f));
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null) return false;
            UICanvasUpdate.SizeRootCanvases();
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Vector3 normal = rect.rotation * Vector3.back;
            Plane plane = new Plane(normal, rect.position);
            float dist = 0f;
            float rayDotPlane = Vector3.Dot(Vector3.Normalize(rect.position - ray.origin), plane.normal);
            if (rayDotPlane != 0f && !plane.Raycast(ray, out dist)) return false;
            worldPoint = ray.GetPoint(dist);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => RectangleContainsScreenPoint(rect, screenPoint, cam, Vector4.zero);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam, Vector4 offset)
        {
            if (rect == null) return false;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
            Rect r = rect.rect;
            return local.x >= r.xMin - offset.x && local.x <= r.xMax + offset.z && local.y >= r.yMin - offset.w && local.y <= r.yMax + offset.y;
        }
    }
}

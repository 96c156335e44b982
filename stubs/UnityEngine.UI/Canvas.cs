// Stand-in for UnityEngine's Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility (UI module), written from the game's callers.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [Flags]
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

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
        [SerializeField] private bool m_PixelPerfect;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private int m_TargetDisplay;
        [SerializeField] private int m_SortingLayerID;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private float m_ReferencePixelsPerUnit = 100f;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
        public float planeDistance { get => m_PlaneDistance; set => m_PlaneDistance = value; }
        public bool pixelPerfect { get => m_PixelPerfect; set => m_PixelPerfect = value; }
        public bool overridePixelPerfect { get; set; }
        public bool overrideSorting { get => m_OverrideSorting; set => m_OverrideSorting = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public int targetDisplay { get => m_TargetDisplay; set => m_TargetDisplay = value; }
        public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
        public string sortingLayerName { get; set; } = "Default";
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }
        public float normalizedSortingGridSize { get; set; } = 0.1f;
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public int renderOrder => s_All.IndexOf(this);
        public int cachedSortingLayerValue => m_SortingLayerID;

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
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public Vector2 renderingDisplaySize => new Vector2(Screen.width, Screen.height);

        public static void ForceUpdateCanvases() => UICanvasUpdate.Run();
        public static Material GetDefaultCanvasMaterial() => null;
        public static Material GetETC1SupportedCanvasMaterial() => null;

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
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
    }

    // Keeps the colour and alpha the UI would draw with; nothing is drawn.
    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        public bool cull { get; set; }
        public bool cullTransparentMesh { get; set; }
        public bool hasMoved => false;
        public bool hasPopInstruction { get; set; }
        public int materialCount { get; set; }
        public int popMaterialCount { get; set; }
        public int absoluteDepth => 0;
        public int relativeDepth => 0;
        public bool hasRectClipping { get; private set; }
        public Rect clipRect { get; private set; }
        private Material m_Material;
        private Texture m_Texture;
        private Mesh m_Mesh;

        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
        public float GetAlpha() => m_Color.a;
        public float GetInheritedAlpha()
        {
            float a = m_Color.a;
            if (gameObject == null) return a;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g == null || !g.enabled) continue;
                    a *= g.alpha;
                    if (g.ignoreParentGroups) return a;
                }
            return a;
        }
        public void EnableRectClipping(Rect rect) { hasRectClipping = true; clipRect = rect; }
        public void DisableRectClipping() { hasRectClipping = false; }
        public void SetMaterial(Material material, int index) => m_Material = material;
        public void SetMaterial(Material material, Texture texture) { m_Material = material; m_Texture = texture; }
        public Material GetMaterial() => m_Material;
        public Material GetMaterial(int index) => m_Material;
        public void SetTexture(Texture texture) => m_Texture = texture;
        public void SetMesh(Mesh mesh) => m_Mesh = mesh;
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

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }

        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) => point;
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;

        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            RectTransform[] rects = child.GetComponentsInChildren<RectTransform>(false);
            if (rects.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Vector3[] corners = new Vector3[4];
            foreach (RectTransform r in rects)
            {
                r.GetWorldCorners(corners);
                for (int j = 0; j < 4; j++)
                {
                    Vector3 p = root.InverseTransformPoint(corners[j]);
                    min = Vector3.Min(p, min); max = Vector3.Max(p, max);
                }
            }
            Bounds b = new Bounds(min, Vector3.zero);
            b.Encapsulate(max);
            return b;
        }
    }
}

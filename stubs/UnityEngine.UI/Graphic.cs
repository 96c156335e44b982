// Stand-in for UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text, VertexHelper, Shadow), written from the game's callers.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Keeps colour, material and raycast settings; CrossFade* apply at once to the CanvasRenderer.
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [NonSerialized] private CanvasRenderer m_CanvasRenderer;
        [NonSerialized] private UnityAction m_OnDirtyLayoutCallback, m_OnDirtyVertsCallback, m_OnDirtyMaterialCallback;
        [NonSerialized] protected bool m_VertsDirty = true;

        /// <summary>
        /// Gives null in this stub, while Unity returns the default UI material, so material and
        /// defaultMaterial are also null unless m_Material is set.
        /// </summary>
        public static Material defaultGraphicMaterial => null;
        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public RectTransform rectTransform => transform as RectTransform ?? GetComponent<RectTransform>();

        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    foreach (Canvas c in t.GetComponents<Canvas>())
                        if (c != null && c.isActiveAndEnabled) { Canvas.Register(c); return c; }
                return null;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty()
        {
            if (!IsActive()) return;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            m_OnDirtyLayoutCallback?.Invoke();
        }
        /// <summary>
        /// Unlike Unity, neither dirty call skips an inactive graphic or registers a graphic
        /// rebuild with CanvasUpdateRegistry; they only set the flag or invoke the callback.
        /// </summary>
        public virtual void SetVerticesDirty() { m_VertsDirty = true; m_OnDirtyVertsCallback?.Invoke(); }
        public virtual void SetMaterialDirty() { m_OnDirtyMaterialCallback?.Invoke(); }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnDisable() { if (rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); base.OnDisable(); }
        /// <summary>
        /// Returns the raw rect even on a pixel-perfect canvas, where Unity snaps it to pixels.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : new Rect();

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        /// <summary>
        /// The duration and ignoreTimeScale arguments are ignored, while Unity tweens the colour
        /// over the duration.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color c = canvasRenderer.GetColor();
            if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
            if (useAlpha) c.a = targetColor.a;
            canvasRenderer.SetColor(c);
        }
        /// <summary>
        /// Also ignores duration and ignoreTimeScale, unlike Unity, which tweens the alpha.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
    }

    public interface IMaskable { void RecalculateMasking(); }
    public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }

    public abstract class MaskableGraphic : Graphic, IMaskable
    {
        public virtual void RecalculateMasking() { SetMaterialDirty(); }
    }

    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> m_Verts = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();
        public VertexHelper() { }
        public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
        public void Dispose() => Clear();
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            int s = m_Verts.Count; m_Verts.AddRange(verts);
            for (int i = 0; i < verts.Count; i++) m_Indices.Add(s + i);
        }
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in m_Indices) stream.Add(m_Verts[i]);
        }
    }

    [ExecuteAlways]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        [NonSerialized] private Graphic m_Graphic;
        protected Graphic graphic => m_Graphic != null ? m_Graphic : (m_Graphic = GetComponent<Graphic>());
        protected override void OnEnable() { base.OnEnable(); if (graphic != null) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic != null) graphic.SetVerticesDirty(); base.OnDisable(); }
        public abstract void ModifyMesh(VertexHelper vh);
    }

    // Drop shadow under a graphic: keeps its colour and offset, adds an offset copy of the vertices.
    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var output = new List<UIVertex>();
            vh.GetUIVertexStream(output);
            int count = output.Count;
            var result = new List<UIVertex>(count * 2);
            for (int i = 0; i < count; i++)
            {
                UIVertex v = output[i];
                v.position += new Vector3(m_EffectDistance.x, m_EffectDistance.y, 0f);
                Color32 c = m_EffectColor;
                if (m_UseGraphicAlpha) c.a = (byte)(c.a * output[i].color.a / 255);
                v.color = c;
                result.Add(v);
            }
            result.AddRange(output);
            vh.Clear();
            vh.AddUIVertexTriangleStream(result);
        }
    }

    // A sprite drawn in a rect, with fill settings; its preferred size is the sprite's size in canvas units.
    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1f;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => activeSprite; set { if (m_OverrideSprite == value) return; m_OverrideSprite = value; SetAllDirty(); } }
        private Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;
        public Type type { get => m_Type; set { if (m_Type == value) return; m_Type = value; SetVerticesDirty(); } }
        public float fillAmount { get => m_FillAmount; set { float v = Mathf.Clamp01(value); if (m_FillAmount == v) return; m_FillAmount = v; SetVerticesDirty(); } }

        public float pixelsPerUnit
        {
            get
            {
                float spritePixelsPerUnit = activeSprite != null ? activeSprite.pixelsPerUnit : 100f;
                Canvas c = canvas;
                float referencePixelsPerUnit = c != null ? c.referencePixelsPerUnit : 100f;
                return spritePixelsPerUnit / referencePixelsPerUnit * m_PixelsPerUnitMultiplier;
            }
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        /// <summary>
        /// For Sliced and Tiled this stub gives 0, where Unity uses the sprite's border size
        /// divided by pixelsPerUnit.
        /// </summary>
        public virtual float preferredWidth => activeSprite == null || m_Type == Type.Sliced || m_Type == Type.Tiled ? 0f : activeSprite.rect.width / pixelsPerUnit;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => activeSprite == null || m_Type == Type.Sliced || m_Type == Type.Tiled ? 0f : activeSprite.rect.height / pixelsPerUnit;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }
        public Rect uvRect { get => m_UVRect; set { if (m_UVRect == value) return; m_UVRect = value; SetVerticesDirty(); } }
    }

    // Legacy UI text: keeps every setting; sizes and glyph positions come from TextGenerator's layout.
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] private Font m_Font;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private bool m_BestFit;
        [SerializeField] private int m_MinSize = 10;
        [SerializeField] private int m_MaxSize = 40;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] private float m_LineSpacing = 1f;
        [NonSerialized] private TextGenerator m_TextCacheForLayout;
        public TextGenerator cachedTextGeneratorForLayout => m_TextCacheForLayout ??= new TextGenerator();

        public Font font { get => m_Font; set { if (m_Font == value) return; m_Font = value; SetAllDirty(); } }
        public virtual string text
        {
            get => m_Text;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(m_Text)) return;
                    m_Text = string.Empty; SetVerticesDirty();
                }
                else if (m_Text != value) { m_Text = value; SetVerticesDirty(); SetLayoutDirty(); }
            }
        }
        public int resizeTextMaxSize { get => m_MaxSize; set { if (m_MaxSize == value) return; m_MaxSize = value; SetAllDirty(); } }
        public TextAnchor alignment { get => m_Alignment; set { if (m_Alignment == value) return; m_Alignment = value; SetAllDirty(); } }
        public int fontSize { get => m_FontSize; set { if (m_FontSize == value) return; m_FontSize = value; SetAllDirty(); } }
        public FontStyle fontStyle { get => m_FontStyle; set { if (m_FontStyle == value) return; m_FontStyle = value; SetAllDirty(); } }

        /// <summary>
        /// Unity derives this from the font size for a non-dynamic font, which this stub does not.
        /// </summary>
        public float pixelsPerUnit { get { Canvas c = canvas; return c != null ? c.scaleFactor : 1f; } }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            // Unlike Unity, no font, fontStyle, vertical overflow or bounds flags are set, so
            // TextGenerator lays out with those left at their defaults.
            var s = new TextGenerationSettings
            {
                generationExtents = extents,
                fontSize = m_FontSize,
                resizeTextMinSize = m_MinSize,
                resizeTextMaxSize = m_MaxSize,
                resizeTextForBestFit = m_BestFit,
                textAnchor = m_Alignment,
                scaleFactor = pixelsPerUnit,
                color = color,
                pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f),
                richText = m_RichText,
                lineSpacing = m_LineSpacing,
                horizontalOverflow = m_HorizontalOverflow,
            };
            return s;
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight
        {
            get
            {
                float w = GetPixelAdjustedRect().size.x;
                return cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(w, 0f))) / pixelsPerUnit;
            }
        }
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
    }
}

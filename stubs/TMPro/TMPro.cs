// Stand-in for TextMesh Pro (TMP_Text, TextMeshProUGUI, TextMeshPro, font assets, settings, text info), written from the game's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0x0, Bold = 0x1, Italic = 0x2, Underline = 0x4, LowerCase = 0x8, UpperCase = 0x10, SmallCaps = 0x20, Strikethrough = 0x40, Superscript = 0x80, Subscript = 0x100, Highlight = 0x200 }
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224,
        Converted = 65535
    }

    public abstract class TMP_Asset : ScriptableObject
    {
    }

    /// <summary>
    /// Empty in this stub, whereas TMP's font asset carries the font's character and glyph tables.
    /// </summary>
    public class TMP_FontAsset : TMP_Asset
    {
    }

    // The project-wide TMP settings; the fallback font list is shared by every text.
    public class TMP_Settings : ScriptableObject
    {
        /// <summary>
        /// A static list that starts empty and is filled only by callers, whereas TMP reads this
        /// list from the TMP Settings asset.
        /// </summary>
        private static readonly List<TMP_FontAsset> s_FallbackFontAssets = new List<TMP_FontAsset>();
        public static List<TMP_FontAsset> fallbackFontAssets => s_FallbackFontAssets;
    }

    public struct TMP_CharacterInfo
    {
        /// <summary>
        /// Only the two corners are kept, whereas TMP's character info also holds the character,
        /// its index, vertices, colours and more.
        /// </summary>
        public Vector3 bottomLeft, topRight;
    }

    public class TMP_TextInfo
    {
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
    }

    // Keeps every text setting; the text info (characters with their boxes), preferred and
    // rendered sizes and auto-sizing come from a fixed-advance layout of the parsed text.
    [RequireComponent(typeof(RectTransform))]
    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        static readonly Regex s_Tag = new Regex(@"<\/?[A-Za-z#][^<>]*>", RegexOptions.Compiled);

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_fontSizeMin = 18f;
        [SerializeField] protected float m_fontSizeMax = 72f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected float m_characterSpacing, m_lineSpacing;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected int m_maxVisibleCharacters = 99999, m_maxVisibleLines = 99999;
        [SerializeField] protected Vector4 m_margin = Vector4.zero;
        [SerializeField] protected bool m_parseCtrlCharacters = true;
        [NonSerialized] protected TMP_TextInfo m_textInfo;
        [NonSerialized] protected bool m_havePropertiesChanged = true;
        [NonSerialized] private Vector2 m_rendered;

        public virtual string text { get => m_text; set { if (m_text == value) return; m_text = value ?? string.Empty; SetChanged(); } }
        public bool enableAutoSizing { get => m_enableAutoSizing; set { if (m_enableAutoSizing == value) return; m_enableAutoSizing = value; SetChanged(); } }
        public FontStyles fontStyle { get => m_fontStyle; set { if (m_fontStyle == value) return; m_fontStyle = value; SetChanged(); } }
        public virtual Vector4 margin { get => m_margin; set { if (m_margin == value) return; m_margin = value; SetChanged(); } }
        public float alpha { get => color.a; set { Color c = color; if (c.a == value) return; c.a = value; color = c; } }
        public override Color color { get => base.color; set { if (base.color == value) return; base.color = value; m_havePropertiesChanged = true; } }

        public TMP_TextInfo textInfo { get { EnsureLayout(); return m_textInfo; } }
        /// <summary>
        /// The box is centred on the rect's area inside the margins, whatever the alignment,
        /// whereas TMP centres textBounds on the drawn characters.
        /// </summary>
        public Bounds textBounds { get { EnsureLayout(); return new Bounds(new Vector3(RectArea().center.x, RectArea().center.y, 0f), new Vector3(m_rendered.x, m_rendered.y, 0f)); } }
        public Bounds bounds => textBounds;

        public virtual float minWidth => 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
        public virtual float preferredWidth => GetPreferredValues().x;
        public virtual float preferredHeight => GetPreferredValues(Mathf.Max(0f, RectSize().x), 0f).y;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        protected void SetChanged() { m_havePropertiesChanged = true; SetVerticesDirty(); SetLayoutDirty(); }

        // The text as drawn: rich-text tags removed and the case styles applied.
        public string GetParsedText()
        {
            string s = m_text ?? string.Empty;
            if (m_isRichText) s = s_Tag.Replace(s, string.Empty);
            if (m_parseCtrlCharacters) s = s.Replace("\\n", "\n").Replace("\\t", "\t");
            if ((m_fontStyle & FontStyles.UpperCase) != 0 || (m_fontStyle & FontStyles.SmallCaps) != 0) s = s.ToUpperInvariant();
            else if ((m_fontStyle & FontStyles.LowerCase) != 0) s = s.ToLowerInvariant();
            return s;
        }

        public Vector2 GetPreferredValues() => GetPreferredValues(0f, 0f);
        public Vector2 GetPreferredValues(float width, float height) => Measure(GetParsedText(), width, m_enableAutoSizing ? m_fontSizeMax : m_fontSize);

        private float Spacing(float size) => m_characterSpacing * size * 0.01f;
        private float LineSpacingFactor => 1f + m_lineSpacing * 0.01f;

        private Vector2 Measure(string parsed, float width, float size)
        {
            float innerWidth = width > 0f ? width - m_margin.x - m_margin.z : 0f;
            bool wrap = m_enableWordWrapping && innerWidth > 0f;
            Vector2 m = UITextLayout.Measure(parsed, size, LineSpacingFactor, innerWidth, wrap, Spacing(size));
            return new Vector2(m.x + m_margin.x + m_margin.z, m.y + m_margin.y + m_margin.w);
        }

        private Vector2 RectSize() => rectTransform != null ? rectTransform.rect.size : Vector2.zero;
        private Rect RectArea()
        {
            Rect r = rectTransform != null ? rectTransform.rect : new Rect();
            return new Rect(r.xMin + m_margin.x, r.yMin + m_margin.w, Mathf.Max(0f, r.width - m_margin.x - m_margin.z), Mathf.Max(0f, r.height - m_margin.y - m_margin.w));
        }

        private void EnsureLayout() { if (m_havePropertiesChanged || m_textInfo == null) ForceMeshUpdate(); }

        public void ForceMeshUpdate() => ForceMeshUpdate(false, false);
        /// <summary>
        /// Both arguments are ignored and no mesh is built. Layout runs even on an inactive object,
        /// whereas TMP skips inactive objects unless ignoreActiveState is set and fills the mesh.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false)
        {
            m_havePropertiesChanged = false;
            m_textInfo ??= new TMP_TextInfo();
            string parsed = GetParsedText();
            Rect area = RectArea();
            bool wrap = m_enableWordWrapping && area.width > 0f;
            float size = m_fontSize;
            if (m_enableAutoSizing)
            {
                size = m_fontSizeMax;
                while (size > m_fontSizeMin)
                {
                    Vector2 fit = UITextLayout.Measure(parsed, size, LineSpacingFactor, area.width, wrap, Spacing(size));
                    if (fit.x <= area.width + 0.001f && fit.y <= area.height + 0.001f) break;
                    size = Mathf.Max(m_fontSizeMin, size - 1f);
                }
            }
            int a = (int)m_textAlignment;
            float hAlign = (a & 0x4) != 0 ? 1f : (a & 0x2) != 0 ? 0.5f : 0f;
            float vAlign = (a & 0x400) != 0 || (a & 0x800) != 0 ? 0f : (a & 0x200) != 0 || (a & 0x1000) != 0 ? 0.5f : 1f;
            List<UITextLayout.Glyph> glyphs = UITextLayout.Layout(parsed, size, LineSpacingFactor, area, hAlign, vAlign, wrap, Spacing(size));

            TMP_TextInfo info = m_textInfo;
            int count = glyphs.Count;
            if (info.characterInfo == null || info.characterInfo.Length < count + 1)
                info.characterInfo = new TMP_CharacterInfo[Mathf.NextPowerOfTwo(count + 1)];
            else Array.Clear(info.characterInfo, 0, info.characterInfo.Length);
            int visible = 0;
            float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
            for (int i = 0; i < count; i++)
            {
                UITextLayout.Glyph g = glyphs[i];
                bool isVisible = !char.IsWhiteSpace(g.c) && visible < m_maxVisibleCharacters && g.line < m_maxVisibleLines;
                if (isVisible) visible++;
                info.characterInfo[i] = new TMP_CharacterInfo { bottomLeft = new Vector3(g.xMin, g.yMin, 0f), topRight = new Vector3(g.xMax, g.yMax, 0f) };
                if (isVisible) { minX = Mathf.Min(minX, g.xMin); maxX = Mathf.Max(maxX, g.xMax); minY = Mathf.Min(minY, g.yMin); maxY = Mathf.Max(maxY, g.yMax); }
            }
            m_rendered = visible > 0 ? new Vector2(maxX - minX, maxY - minY) : Vector2.zero;
        }

        protected override void OnEnable() { base.OnEnable(); m_havePropertiesChanged = true; }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public class TextMeshProUGUI : TMP_Text
    {
    }

    // The world-space variant (drawn by a MeshRenderer in Unity); sorting values are kept.
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class TextMeshPro : TMP_Text
    {
    }
}

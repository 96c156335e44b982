// Stand-in for UnityEngine's text generation types (TextAnchor, FontStyle, wrap modes, UIVertex, TextGenerator), written from the game's callers.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, color = new Color32(255, 255, 255, 255) };
    }

    /// <summary>
    /// Entries here carry no data, whereas Unity's UICharInfo holds each character's cursor
    /// position and width.
    /// </summary>
    public struct UICharInfo { }
    /// <summary>
    /// Only the line height is kept here. Unity's UILineInfo also holds the line's start character
    /// index, top Y and leading.
    /// </summary>
    public struct UILineInfo { public int height; }

    public struct TextGenerationSettings
    {
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public TextAnchor textAnchor;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    // Lays text out with a fixed advance per character, so sizes and character positions follow the text
    // length, font size, line spacing, wrapping and alignment. Output is in pixels (local units * scaleFactor),
    // four vertices per visible (non-whitespace) character: top-left, top-right, bottom-right, bottom-left.
    public sealed class TextGenerator
    {
        private readonly List<UIVertex> m_Verts = new List<UIVertex>();
        private readonly List<UICharInfo> m_Chars = new List<UICharInfo>();
        private readonly List<UILineInfo> m_Lines = new List<UILineInfo>();

        public TextGenerator() { }
        public TextGenerator(int initialCapacity) { m_Verts.Capacity = initialCapacity * 4; }

        public IList<UIVertex> verts => m_Verts;

        public void Invalidate() { m_Verts.Clear(); m_Chars.Clear(); m_Lines.Clear(); }

        /// <summary>
        /// Width here comes from a fixed advance of half the font size per character, not from a
        /// font's glyphs as in Unity. For example, 10 characters at size 20 give 10 * 10 = 100,
        /// times scaleFactor.
        /// </summary>
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            string plain = UITextLayout.Plain(str, settings.richText);
            float scale = settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
            return UITextLayout.Measure(plain, settings.fontSize, settings.lineSpacing, 0f, false, 0f).x * scale;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            string plain = UITextLayout.Plain(str, settings.richText);
            float scale = settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
            float width = settings.generationExtents.x;
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && width > 0f;
            return UITextLayout.Measure(plain, settings.fontSize, settings.lineSpacing, width, wrap, 0f).y * scale;
        }

        /// <summary>
        /// Every call rebuilds the output from fixed per-character metrics and then returns true.
        /// Unity lays text out with the font's glyph metrics and can return false when generation
        /// fails.
        /// </summary>
        public bool Populate(string str, TextGenerationSettings settings)
        {
            Invalidate();
            float scale = settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
            Vector2 size = settings.generationExtents; // local units; output is in pixels
            string plain = UITextLayout.Plain(str ?? string.Empty, settings.richText);
            int fontSize = settings.fontSize;
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && size.x > 0f;
            if (settings.resizeTextForBestFit)
                fontSize = UITextLayout.BestFit(plain, settings.resizeTextMinSize, settings.resizeTextMaxSize, settings.lineSpacing, size, wrap, 0f);
            Rect rect = new Rect(-settings.pivot.x * size.x, -settings.pivot.y * size.y, size.x, size.y);
            int a = (int)settings.textAnchor;
            float hAlign = (a % 3) * 0.5f, vAlign = 1f - (a / 3) * 0.5f;
            List<UITextLayout.Glyph> glyphs = UITextLayout.Layout(plain, fontSize, settings.lineSpacing, rect, hAlign, vAlign, wrap, 0f);
            int lastLine = -1;
            Color32 col = settings.color;
            foreach (UITextLayout.Glyph g in glyphs)
            {
                if (g.line != lastLine)
                {
                    lastLine = g.line;
                    m_Lines.Add(new UILineInfo { height = Mathf.RoundToInt((g.yMax - g.yMin) * scale) });
                }
                m_Chars.Add(new UICharInfo());
                if (char.IsWhiteSpace(g.c)) continue;
                UIVertex v = UIVertex.simpleVert; v.color = col;
                v.position = new Vector3(g.xMin, g.yMax, 0f) * scale; m_Verts.Add(v);
                v.position = new Vector3(g.xMax, g.yMax, 0f) * scale; m_Verts.Add(v);
                v.position = new Vector3(g.xMax, g.yMin, 0f) * scale; m_Verts.Add(v);
                v.position = new Vector3(g.xMin, g.yMin, 0f) * scale; m_Verts.Add(v);
            }
            return true;
        }
    }

    // Shared text layout for legacy Text and TextMeshPro: advance = fontSize * 0.5 per character,
    // line height = fontSize * 1.15 * lineSpacing; rich-text tags are not characters.
    internal static class UITextLayout
    {
        public const float Advance = 0.5f, LineHeight = 1.15f;
        static readonly Regex s_Tag = new Regex(@"<\/?[A-Za-z#][^<>]*>", RegexOptions.Compiled);

        public struct Glyph { public char c; public int index; public int line; public float xMin, xMax, yMin, yMax; }

        public static string Plain(string s, bool richText)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            return richText ? s_Tag.Replace(s, string.Empty) : s;
        }

        // A laid-out line: characters [start, end) of the plain text, and the index of the character that
        // broke it ('\n' or the space a wrap replaced), or -1.
        public struct Line { public int start, end, breakAt; public int Length => end - start; }

        public static List<Line> Lines(string plain, float fontSize, float width, bool wrap, float spacing)
        {
            var lines = new List<Line>();
            float adv = fontSize * Advance + spacing;
            int perLine = wrap && adv > 0f ? Mathf.Max(1, Mathf.FloorToInt((width + 0.001f) / adv)) : int.MaxValue;
            int lineStart = 0, lastSpace = -1, n = plain.Length;
            for (int i = 0; i < n; i++)
            {
                char c = plain[i];
                if (c == '\r') continue;
                if (c == '\n') { lines.Add(new Line { start = lineStart, end = i > lineStart && plain[i - 1] == '\r' ? i - 1 : i, breakAt = i }); lineStart = i + 1; lastSpace = -1; continue; }
                if (i - lineStart + 1 > perLine && i > lineStart)
                {
                    if (c == ' ') { lines.Add(new Line { start = lineStart, end = i, breakAt = i }); lineStart = i + 1; lastSpace = -1; continue; }
                    if (lastSpace >= lineStart) { lines.Add(new Line { start = lineStart, end = lastSpace, breakAt = lastSpace }); lineStart = lastSpace + 1; lastSpace = -1; }
                    else { lines.Add(new Line { start = lineStart, end = i, breakAt = -1 }); lineStart = i; }
                }
                if (c == ' ') lastSpace = i;
            }
            lines.Add(new Line { start = lineStart, end = n, breakAt = -1 });
            return lines;
        }

        public static Vector2 Measure(string plain, float fontSize, float lineSpacing, float width, bool wrap, float spacing)
        {
            if (string.IsNullOrEmpty(plain)) return new Vector2(0f, fontSize * LineHeight);
            List<Line> lines = Lines(plain, fontSize, width, wrap, spacing);
            int longest = 0;
            foreach (Line l in lines) longest = Mathf.Max(longest, l.Length);
            float adv = fontSize * Advance + spacing;
            float lh = fontSize * LineHeight;
            return new Vector2(longest * adv, lh + (lines.Count - 1) * lh * lineSpacing);
        }

        public static int BestFit(string plain, int min, int max, float lineSpacing, Vector2 size, bool wrap, float spacing)
        {
            if (max < min) max = min;
            for (int s = max; s > min; s--)
            {
                Vector2 m = Measure(plain, s, lineSpacing, size.x, wrap, spacing);
                if (m.x <= size.x + 0.001f && m.y <= size.y + 0.001f) return s;
            }
            return min;
        }

        // Positions every character of the plain text (whitespace and line breaks included, glyph i is
        // character i) inside rect by alignment (0 = left/bottom, 1 = right/top).
        public static List<Glyph> Layout(string plain, float fontSize, float lineSpacing, Rect rect, float hAlign, float vAlign, bool wrap, float spacing)
        {
            var glyphs = new List<Glyph>();
            if (string.IsNullOrEmpty(plain)) return glyphs;
            List<Line> lines = Lines(plain, fontSize, rect.width, wrap, spacing);
            float adv = fontSize * Advance + spacing;
            float lh = fontSize * LineHeight;
            float total = lh + (lines.Count - 1) * lh * lineSpacing;
            float top = rect.yMax - (rect.height - total) * (1f - vAlign);
            var slots = new Glyph[plain.Length];
            var filled = new bool[plain.Length];
            for (int li = 0; li < lines.Count; li++)
            {
                Line line = lines[li];
                float lineTop = top - li * lh * lineSpacing;
                float x = rect.xMin + (rect.width - line.Length * adv) * hAlign;
                for (int i = line.start; i < line.end; i++)
                {
                    slots[i] = new Glyph { c = plain[i], index = i, line = li, xMin = x, xMax = x + fontSize * Advance, yMin = lineTop - lh, yMax = lineTop };
                    filled[i] = true;
                    x += adv;
                }
                if (line.breakAt >= 0)
                    for (int i = line.end; i <= line.breakAt; i++)
                    {
                        slots[i] = new Glyph { c = plain[i], index = i, line = li, xMin = x, xMax = x, yMin = lineTop - lh, yMax = lineTop };
                        filled[i] = true;
                    }
            }
            for (int i = 0; i < plain.Length; i++)
                if (filled[i]) glyphs.Add(slots[i]);
            return glyphs;
        }
    }
}

// Stand-in for UnityEngine's Texture, Texture2D, RenderTexture, Cubemap, Sprite and Font (pixel storage kept, nothing drawn), written from the game's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = wrapModeV = value; } }
        public uint updateCount { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] _pixels; // null until written: reads give clear black
        public TextureFormat format { get; private set; }

        /// <summary>A texture asset read from a data file (Resources): a small blank image.</summary>
        public Texture2D() : this(4, 4) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height); format = textureFormat;
            wrapMode = TextureWrapMode.Repeat;
        }

        bool HasAlpha => format != TextureFormat.RGB24 && format != TextureFormat.RGB565 && format != TextureFormat.R8 && format != TextureFormat.R16
            && format != TextureFormat.RG16 && format != TextureFormat.RHalf && format != TextureFormat.RGHalf && format != TextureFormat.RFloat
            && format != TextureFormat.RGFloat && format != TextureFormat.DXT1;
        bool IsFloat => format == TextureFormat.RHalf || format == TextureFormat.RGHalf || format == TextureFormat.RGBAHalf
            || format == TextureFormat.RFloat || format == TextureFormat.RGFloat || format == TextureFormat.RGBAFloat;

        // Values are stored at the precision of the texture format.
        Color Store(Color c)
        {
            if (!IsFloat)
            {
                c = new Color(Q(c.r), Q(c.g), Q(c.b), Q(c.a));
            }
            if (!HasAlpha) c.a = 1f;
            return c;
        }
        static float Q(float v) => (float)Math.Round(Math.Clamp(v, 0f, 1f) * 255f) / 255f;

        Color[] Pixels
        {
            get
            {
                if (_pixels == null || _pixels.Length != m_Width * m_Height)
                {
                    var p = new Color[m_Width * m_Height];
                    if (!HasAlpha) for (int i = 0; i < p.Length; i++) p[i] = new Color(0, 0, 0, 1);
                    _pixels = p;
                }
                return _pixels;
            }
        }

        int Wrap(int v, int size, TextureWrapMode mode)
        {
            if (size <= 0) return 0;
            switch (mode)
            {
                case TextureWrapMode.Clamp: return Math.Clamp(v, 0, size - 1);
                case TextureWrapMode.Mirror: { int period = size * 2; int m = ((v % period) + period) % period; return m < size ? m : period - 1 - m; }
                case TextureWrapMode.MirrorOnce: { int a = v < 0 ? -v - 1 : v; return Math.Clamp(a, 0, size - 1); }
                default: return ((v % size) + size) % size;
            }
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return new Color(0, 0, 0, 0);
            if (_pixels == null) return HasAlpha ? new Color(0, 0, 0, 0) : new Color(0, 0, 0, 1);
            return _pixels[Wrap(y, m_Height, wrapModeV) * m_Width + Wrap(x, m_Width, wrapModeU)];
        }

        /// <summary>
        /// Coordinates outside the texture are dropped in this stub; Unity instead wraps or clamps
        /// them by the wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = Store(color);
        }

        public void Apply() => Apply(true, false);
        /// <summary>
        /// This stub only counts the update and ignores makeNoLongerReadable; Unity also uploads
        /// the pixels and, when asked, frees the readable copy.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { updateCount++; }

        /// <summary>Copies from the active RenderTexture (which holds only its clear colour, since nothing is drawn).</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            int w = (int)source.width, h = (int)source.height, sx = (int)source.x, sy = (int)source.y;
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++)
                SetPixel(destX + i, destY + j, rt != null ? rt.ReadPixel(sx + i, sy + j) : new Color(0, 0, 0, 1));
        }
    }

    public class RenderTexture : Texture
    {
        static RenderTexture s_active;
        internal Color ClearColor = new Color(0, 0, 0, 0);
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width; m_Height = height;
            wrapMode = TextureWrapMode.Clamp;
        }

        public static RenderTexture active { get => s_active; set => s_active = value; }
        public bool enableRandomWrite { get; set; }

        /// <summary>
        /// This stub allocates nothing and always reports success, unlike Unity, which creates the
        /// GPU resource here.
        /// </summary>
        public bool Create() { return true; }

        internal Color ReadPixel(int x, int y) => ClearColor;
    }

    public sealed class Cubemap : Texture
    {
        public Cubemap() { }
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Bounds bounds
        {
            get
            {
                float ppu = pixelsPerUnit <= 0f ? 100f : pixelsPerUnit;
                var size = new Vector3(rect.width / ppu, rect.height / ppu, 0f);
                var center = new Vector3((rect.width * 0.5f - pivot.x) / ppu, (rect.height * 0.5f - pivot.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }

        public Sprite() { }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public int fontSize { get; set; } = 16;
    }
}

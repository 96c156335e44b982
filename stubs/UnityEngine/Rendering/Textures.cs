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
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public TextureWrapMode wrapModeW { get; set; }
        public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = wrapModeV = wrapModeW = value; } }
        public virtual TextureDimension dimension => TextureDimension.Tex2D;
        public virtual int mipmapCount => 1;
        public virtual bool isReadable => true;
        public Vector2 texelSize => new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f);
        public static int masterTextureLimit { get => QualitySettings.masterTextureLimit; set => QualitySettings.masterTextureLimit = value; }
        public static AnisotropicFiltering anisotropicFiltering { get => QualitySettings.anisotropicFiltering; set => QualitySettings.anisotropicFiltering = value; }
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
        public uint updateCount { get; protected set; }
        public void IncrementUpdateCount() => updateCount++;
    }

    public class Texture2D : Texture
    {
        Color[] _pixels; // null until written: reads give clear black
        public TextureFormat format { get; private set; }
        int _mipCount = 1;
        public override int mipmapCount => _mipCount;
        bool _readable = true;
        public override bool isReadable => _readable;
        public bool alphaIsTransparency { get; set; }
        /// <summary>The raw bytes last given to LoadImage / LoadRawTextureData.</summary>
        public byte[] RawImageBytes { get; private set; }

        /// <summary>A texture asset read from a data file (Resources): a small blank image.</summary>
        public Texture2D() : this(4, 4) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height); format = textureFormat;
            _mipCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            wrapMode = TextureWrapMode.Repeat;
        }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount > 1, linear) { }

        static Texture2D s_white, s_black, s_gray, s_red, s_normal;
        static Texture2D Solid(ref Texture2D cache, string n, Color c)
        {
            if (cache == null) { cache = new Texture2D(4, 4, TextureFormat.RGBA32, false); cache.name = n; var p = new Color[16]; for (int i = 0; i < 16; i++) p[i] = c; cache.SetPixels(p); cache.Apply(); }
            return cache;
        }
        public static Texture2D whiteTexture => Solid(ref s_white, "UnityWhite", new Color(1, 1, 1, 1));
        public static Texture2D blackTexture => Solid(ref s_black, "UnityBlack", new Color(0, 0, 0, 0));
        public static Texture2D grayTexture => Solid(ref s_gray, "UnityGrey", new Color(0.5f, 0.5f, 0.5f, 0.5f));
        public static Texture2D redTexture => Solid(ref s_red, "UnityRed", new Color(1, 0, 0, 1));
        public static Texture2D normalTexture => Solid(ref s_normal, "UnityNormalMap", new Color(0.5f, 0.5f, 1f, 0.5f));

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
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = GetPixel(x0, y0), b = GetPixel(x0 + 1, y0), c = GetPixel(x0, y0 + 1), d = GetPixel(x0 + 1, y0 + 1);
            Color ab = Lerp(a, b, tx), cd = Lerp(c, d, tx);
            return Lerp(ab, cd, ty);
        }
        static Color Lerp(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = Store(color);
        }
        public void SetPixel(int x, int y, Color color, int mipLevel) { if (mipLevel == 0) SetPixel(x, y, color); }

        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[Math.Max(0, blockWidth * blockHeight)];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) => GetPixels(x, y, blockWidth, blockHeight);
        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(Color[] colors, int miplevel) { if (miplevel == 0) SetPixels(colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Texture2D.SetPixels: array size does not match the block size");
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) { if (miplevel == 0) SetPixels(x, y, blockWidth, blockHeight, colors); }
        public Color32[] GetPixels32() => GetPixels32(0);
        public Color32[] GetPixels32(int miplevel)
        {
            var src = GetPixels();
            var r = new Color32[src.Length];
            for (int i = 0; i < r.Length; i++) r[i] = To32(src[i]);
            return r;
        }
        public void SetPixels32(Color32[] colors) => SetPixels32(colors, 0);
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(0, 0, m_Width, m_Height, colors, miplevel);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel = 0)
        {
            if (miplevel != 0) return;
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Texture2D.SetPixels32: array size does not match the block size");
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++)
                { var c = colors[j * blockWidth + i]; SetPixel(x + i, y + j, new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f)); }
        }
        static Color32 To32(Color c) => new Color32((byte)Math.Round(Math.Clamp(c.r, 0f, 1f) * 255f), (byte)Math.Round(Math.Clamp(c.g, 0f, 1f) * 255f),
            (byte)Math.Round(Math.Clamp(c.b, 0f, 1f) * 255f), (byte)Math.Round(Math.Clamp(c.a, 0f, 1f) * 255f));

        public void Apply() => Apply(true, false);
        public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { updateCount++; if (makeNoLongerReadable) _readable = false; }

        /// <summary>Copies from the active RenderTexture (which holds only its clear colour, since nothing is drawn).</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            int w = (int)source.width, h = (int)source.height, sx = (int)source.x, sy = (int)source.y;
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++)
                SetPixel(destX + i, destY + j, rt != null ? rt.ReadPixel(sx + i, sy + j) : new Color(0, 0, 0, 1));
        }

        public bool Resize(int width, int height) { m_Width = width; m_Height = height; _pixels = null; return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }
        public bool Reinitialize(int width, int height) => Resize(width, height);
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) => Resize(width, height, format, hasMipMap);

        public void LoadRawTextureData(byte[] data) { RawImageBytes = data; }
        public byte[] GetRawTextureData()
        {
            var p = GetPixels32(); var b = new byte[p.Length * 4];
            for (int i = 0; i < p.Length; i++) { b[i * 4] = p[i].r; b[i * 4 + 1] = p[i].g; b[i * 4 + 2] = p[i].b; b[i * 4 + 3] = p[i].a; }
            return b;
        }

        /// <summary>Keeps any bytes; a PNG header gives the size, other data leaves the size unchanged.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            RawImageBytes = data;
            if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                if (w > 0 && h > 0 && w < 1 << 15 && h < 1 << 15) { m_Width = w; m_Height = h; _pixels = null; }
            }
            if (markNonReadable) _readable = false;
            updateCount++;
            return data != null;
        }

        public byte[] EncodeToPNG() => PngWriter.Encode(m_Width, m_Height, GetPixels32());
        public byte[] EncodeToJPG() => EncodeToPNG();
        public byte[] EncodeToJPG(int quality) => EncodeToPNG();
    }

    /// <summary>Writes a minimal RGBA8 PNG (bottom row of the texture last, as Unity does).</summary>
    internal static class PngWriter
    {
        static uint[] s_crc;
        static uint Crc(byte[] buf, int start, int len)
        {
            if (s_crc == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
                s_crc = t;
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = start; i < start + len; i++) crc = s_crc[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
        static void BE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static void Chunk(Stream s, string type, byte[] data)
        {
            BE(s, (uint)data.Length);
            var buf = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, buf, 0);
            Buffer.BlockCopy(data, 0, buf, 4, data.Length);
            s.Write(buf, 0, buf.Length);
            BE(s, Crc(buf, 0, buf.Length));
        }
        public static byte[] Encode(int w, int h, Color32[] px)
        {
            using var ms = new MemoryStream();
            ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            ihdr[0] = (byte)(w >> 24); ihdr[1] = (byte)(w >> 16); ihdr[2] = (byte)(w >> 8); ihdr[3] = (byte)w;
            ihdr[4] = (byte)(h >> 24); ihdr[5] = (byte)(h >> 16); ihdr[6] = (byte)(h >> 8); ihdr[7] = (byte)h;
            ihdr[8] = 8; ihdr[9] = 6; // 8 bits, RGBA
            Chunk(ms, "IHDR", ihdr);
            var raw = new byte[h * (w * 4 + 1)];
            int o = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++) { var c = px[y * w + x]; raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a; }
            }
            using (var zs = new MemoryStream())
            {
                using (var z = new ZLibStream(zs, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
                Chunk(ms, "IDAT", zs.ToArray());
            }
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }
    }

    public enum RenderTextureMemoryless { None = 0, Color = 1, Depth = 2, MSAA = 4 }

    public class RenderTexture : Texture
    {
        static RenderTexture s_active;
        static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
        bool _created;
        internal Color ClearColor = new Color(0, 0, 0, 0);

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width; m_Height = height; this.depth = depth; this.format = format; sRGB = readWrite != RenderTextureReadWrite.Linear;
            wrapMode = TextureWrapMode.Clamp;
        }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format) { }

        public static RenderTexture active { get => s_active; set => s_active = value; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool sRGB { get; private set; }
        public bool enableRandomWrite { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool isPowerOfTwo { get; set; }
        public int volumeDepth { get; set; } = 1;
        public RenderTextureMemoryless memorylessMode { get; set; }
        public bool useDynamicScale { get; set; }
        public new TextureDimension dimension { get; set; } = TextureDimension.Tex2D;
        internal bool IsTemporary;

        public bool Create() { _created = true; return true; }
        public void Release() { _created = false; ClearColor = new Color(0, 0, 0, 0); }
        public bool IsCreated() => _created;
        public void DiscardContents() { }
        public void DiscardContents(bool discardColor, bool discardDepth) { }
        public void MarkRestoreExpected() { }
        public void GenerateMips() { }
        public static bool SupportsStencil(RenderTexture rt) => rt != null && rt.depth >= 24;

        internal Color ReadPixel(int x, int y) => ClearColor;

        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => GetTemporary(width, height, depthBuffer, format, readWrite, 1);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            for (int i = 0; i < s_pool.Count; i++)
            {
                var p = s_pool[i];
                if (p != null && p.width == width && p.height == height && p.depth == depthBuffer && p.format == format && p.antiAliasing == antiAliasing)
                { s_pool.RemoveAt(i); return p; }
            }
            var rt = new RenderTexture(width, height, depthBuffer, format, readWrite) { antiAliasing = antiAliasing, IsTemporary = true };
            rt.Create();
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || !temp.IsTemporary || s_pool.Contains(temp)) return;
            if (s_active == temp) s_active = null;
            s_pool.Add(temp);
        }
    }

    public enum CubemapFace { Unknown = -1, PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }

    public sealed class Cubemap : Texture
    {
        public TextureFormat format { get; private set; }
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain) { m_Width = m_Height = width; format = textureFormat; }
        public Cubemap() { }
        public override TextureDimension dimension => TextureDimension.Cube;
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 textureRectOffset => Vector2.zero;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public bool packed => false;
        public Texture2D associatedAlphaSplitTexture => null;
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

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, new Vector4(0, 0, 0, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, new Vector4(0, 0, 0, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, new Vector4(0, 0, 0, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, new Vector4(0, 0, 0, 0));
        /// <summary>pivot is given normalised (0..1) as in Unity; Sprite.pivot reports it in pixels.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            return new Sprite
            {
                texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, border = border,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture.name
            };
        }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public string[] fontNames { get; set; } = new string[0];
        public bool dynamic => true;
        public int fontSize { get; set; } = 16;
        public int ascent => fontSize;
        public int lineHeight => (int)Math.Ceiling(fontSize * 1.15f);
        public bool HasCharacter(char c) => true;
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "") { fontSize = size, fontNames = fontnames };
        public static string[] GetOSInstalledFontNames() => new[] { "Arial" };
        public static event Action<Font> textureRebuilt;
    }
}

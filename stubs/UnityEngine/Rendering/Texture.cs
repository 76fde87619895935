// Stand-in for the engine: Texture, Texture2D, Sprite and Font (state holders: sizes and pixels are kept, nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14
    }

    public class Texture : Object
    {
        [SerializeField]
        protected int m_Width;
        [SerializeField]
        protected int m_Height;
        [SerializeField]
        private FilterMode m_FilterMode = FilterMode.Bilinear;
        [SerializeField]
        private TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;
        [SerializeField]
        private int m_AnisoLevel = 1;

        protected Texture()
        {
        }

        public virtual int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public FilterMode filterMode
        {
            get { return m_FilterMode; }
            set { m_FilterMode = value; }
        }

        public TextureWrapMode wrapMode
        {
            get { return m_WrapMode; }
            set { m_WrapMode = value; }
        }

        public int anisoLevel
        {
            get { return m_AnisoLevel; }
            set { m_AnisoLevel = value; }
        }
    }

    /// <summary>
    /// A texture whose pixels can be written and read back (kept as Color32, allocated on first
    /// use). LoadImage reads a PNG's or JPEG's size from its header; the pixels are not decoded.
    /// </summary>
    public sealed class Texture2D : Texture
    {
        [SerializeField]
        private TextureFormat m_Format = TextureFormat.RGBA32;
        [SerializeField]
        private bool m_MipChain = true;

        // Replaced, never changed in place, so a copy of the texture never shares its pixels.
        [NonSerialized]
        private Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_Width = width;
            m_Height = height;
            m_Format = format;
            m_MipChain = mipmap;
        }

        Texture2D()
        {
        }

        public TextureFormat format
        {
            get { return m_Format; }
        }

        public int mipmapCount
        {
            get
            {
                if (!m_MipChain)
                {
                    return 1;
                }
                int n = 1;
                int size = Math.Max(m_Width, m_Height);
                while (size > 1)
                {
                    size >>= 1;
                    n++;
                }
                return n;
            }
        }

        Color32[] Pixels
        {
            get
            {
                int n = Math.Max(0, m_Width) * Math.Max(0, m_Height);
                if (m_Pixels == null || m_Pixels.Length != n)
                {
                    // A new texture reads as opaque white.
                    Color32[] p = new Color32[n];
                    for (int i = 0; i < n; i++)
                    {
                        p[i] = new Color32(255, 255, 255, 255);
                    }
                    m_Pixels = p;
                }
                return m_Pixels;
            }
        }

        public void SetPixels32(Color32[] colors)
        {
            SetPixels32(colors, 0);
        }

        /// <summary>
        /// The mip level is ignored here. The array must match the full texture size, and it
        /// replaces the single pixel array. In Unity, the size is checked against that mip level,
        /// and only that level is written.
        /// </summary>
        public void SetPixels32(Color32[] colors, int miplevel)
        {
            int n = m_Width * m_Height;
            if (colors == null || colors.Length != n)
            {
                throw new ArgumentException("Texture2D.SetPixels32: the array size does not match the texture (" + n + " pixels).");
            }
            m_Pixels = (Color32[])colors.Clone();
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])Pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            int n = m_Width * m_Height;
            if (colors == null || colors.Length != n)
            {
                throw new ArgumentException("Texture2D.SetPixels: the array size does not match the texture (" + n + " pixels).");
            }
            Color32[] p = new Color32[n];
            for (int i = 0; i < n; i++)
            {
                p[i] = colors[i];
            }
            m_Pixels = p;
        }

        public Color[] GetPixels()
        {
            Color32[] src = Pixels;
            Color[] result = new Color[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                result[i] = src[i];
            }
            return result;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
            {
                return;
            }
            Color32[] p = (Color32[])Pixels.Clone();
            p[y * m_Width + x] = color;
            m_Pixels = p;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width <= 0 || m_Height <= 0)
            {
                return Color.white;
            }
            // Out-of-range coordinates are always clamped here, whatever wrapMode holds. Unity
            // clamps or repeats them by the texture's wrap mode, so with Repeat an x of width
            // reads column 0 there but the last column here.
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return Pixels[y * m_Width + x];
        }

        /// <summary>
        /// The Apply overloads do nothing in this stub, where pixels are only kept in memory.
        /// Unity's Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        /// <summary>
        /// makeNoLongerReadable is ignored here, so GetPixels still works afterwards. In Unity,
        /// passing true frees the readable copy, and later pixel reads fail.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        public bool Resize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = null;
            return true;
        }

        /// <summary>Takes the size of a PNG or JPEG image; false (and the texture unchanged) when the bytes are neither.</summary>
        public bool LoadImage(byte[] data)
        {
            int w;
            int h;
            if (!ImageSize(data, out w, out h))
            {
                return false;
            }
            m_Width = w;
            m_Height = h;
            // Unity decodes the image into the texture's pixels. Here the pixels are dropped
            // instead, so GetPixels afterwards reads opaque white at the new width and height.
            m_Pixels = null;
            return true;
        }

        internal static bool ImageSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data == null)
            {
                return false;
            }
            // PNG: the signature, then the IHDR chunk with width and height (big-endian).
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return width > 0 && height > 0;
            }
            // JPEG: walk the segments to a start-of-frame marker, which holds height then width.
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF)
                    {
                        return false;
                    }
                    byte marker = data[i + 1];
                    if (marker == 0xFF)
                    {
                        i++;
                        continue;
                    }
                    int length = (data[i + 2] << 8) | data[i + 3];
                    bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (sof)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        return width > 0 && height > 0;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }

        static Texture2D s_White;
        static Texture2D s_Black;

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null)
                {
                    s_White = new Texture2D(4, 4);
                    s_White.name = "White Texture";
                }
                return s_White;
            }
        }

        public static Texture2D blackTexture
        {
            get
            {
                if (s_Black == null)
                {
                    s_Black = new Texture2D(4, 4);
                    s_Black.name = "Black Texture";
                    Color32[] p = new Color32[16];
                    for (int i = 0; i < p.Length; i++)
                    {
                        p[i] = new Color32(0, 0, 0, 0);
                    }
                    s_Black.SetPixels32(p);
                }
                return s_Black;
            }
        }
    }

    /// <summary>A region of a texture used as an image.</summary>
    public sealed class Sprite : Object
    {
        [SerializeField]
        private Texture2D m_Texture;
        [SerializeField]
        private Rect m_Rect;
        [SerializeField]
        private Vector2 m_Pivot;
        [SerializeField]
        private float m_PixelsPerUnit = 100.0f;

        Sprite()
        {
        }

        /// <summary>A sprite over the rect of the texture; the pivot is relative to the rect (0.5, 0.5 is its centre).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100.0f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null)
            {
                Debug.LogError("Sprite.Create: the texture is null.");
                return null;
            }
            Sprite s = new Sprite();
            s.m_Texture = texture;
            s.m_Rect = rect;
            s.m_Pivot = pivot;
            s.m_PixelsPerUnit = pixelsPerUnit;
            s.name = texture.name;
            return s;
        }

        public Texture2D texture
        {
            get { return m_Texture; }
        }

        public Rect rect
        {
            get { return m_Rect; }
        }

        public Rect textureRect
        {
            get { return m_Rect; }
        }

        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot
        {
            get { return new Vector2(m_Pivot.x * m_Rect.width, m_Pivot.y * m_Rect.height); }
        }

        public float pixelsPerUnit
        {
            get { return m_PixelsPerUnit; }
        }

        /// <summary>The sprite's box in world units around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0.0f);
                Vector3 centre = new Vector3((0.5f - m_Pivot.x) * size.x, (0.5f - m_Pivot.y) * size.y, 0.0f);
                return new Bounds(centre, size);
            }
        }
    }

    /// <summary>A font asset in name only: its material and the characters asked for are kept.</summary>
    public sealed class Font : Object
    {
        [SerializeField]
        private Material m_Material;
        [SerializeField]
        private string[] m_FontNames = new string[0];
        [SerializeField]
        private int m_FontSize = 16;

        [NonSerialized]
        private HashSet<char> m_Requested;

        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        public Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public string[] fontNames
        {
            get { return m_FontNames; }
            set { m_FontNames = value ?? new string[0]; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
        }

        /// <summary>
        /// This is a fixed value in this stub. In Unity, a font not set up as dynamic, such as a
        /// bitmap font, reports false.
        /// </summary>
        public bool dynamic
        {
            get { return true; }
        }

        public void RequestCharactersInTexture(string characters)
        {
            RequestCharactersInTexture(characters, 0, FontStyle.Normal);
        }

        public void RequestCharactersInTexture(string characters, int size)
        {
            RequestCharactersInTexture(characters, size, FontStyle.Normal);
        }

        /// <summary>Notes the characters as present in the font's texture.</summary>
        public void RequestCharactersInTexture(string characters, int size, FontStyle style)
        {
            // The size and style are ignored here, and only the characters are noted. Unity
            // renders the glyphs into the font texture at that size and style.
            if (characters == null)
            {
                return;
            }
            if (m_Requested == null)
            {
                m_Requested = new HashSet<char>();
            }
            foreach (char c in characters)
            {
                m_Requested.Add(c);
            }
        }

        /// <summary>A dynamic font has every character.</summary>
        public bool HasCharacter(char c)
        {
            return true;
        }
    }
}

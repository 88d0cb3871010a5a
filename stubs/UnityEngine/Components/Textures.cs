// Stand-in of the Unity engine for headless runs: textures, render textures and sprites with real pixel storage (nothing is drawn).
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width => m_Width;
        public virtual int height => m_Height;
    }

    public class Texture2D : Texture
    {
        // RGBA, 4 bytes a pixel, row 0 at the bottom as in the engine.
        internal byte[] pixels;

        public TextureFormat format { get; internal set; }

        /// <summary>A blank 1x1 texture (what a placeholder asset is).</summary>
        public Texture2D() : this(1, 1) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
        }

        internal void Resize(int w, int h)
        {
            m_Width = w;
            m_Height = h;
            pixels = new byte[Math.Max(0, w) * Math.Max(0, h) * 4];
            if (!HasAlpha(format))
                for (int i = 3; i < pixels.Length; i += 4) pixels[i] = 255;
        }

        internal static bool HasAlpha(TextureFormat f) => f != TextureFormat.RGB24;

        static byte ToByte(float v) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);

        // The default wrap mode repeats the texture.
        int Index(int x, int y)
        {
            x %= m_Width; if (x < 0) x += m_Width;
            y %= m_Height; if (y < 0) y += m_Height;
            return (y * m_Width + x) * 4;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width <= 0 || m_Height <= 0) return new Color();
            int i = Index(x, y);
            return new Color
            {
                r = pixels[i] / 255f,
                g = pixels[i + 1] / 255f,
                b = pixels[i + 2] / 255f,
                a = HasAlpha(format) ? pixels[i + 3] / 255f : 1f,
            };
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (m_Width <= 0 || m_Height <= 0) return;
            int i = Index(x, y);
            pixels[i] = ToByte(color.r);
            pixels[i + 1] = ToByte(color.g);
            pixels[i + 2] = ToByte(color.b);
            pixels[i + 3] = HasAlpha(format) ? ToByte(color.a) : (byte)255;
        }

        /// <summary>Copies a block of the active render target into the texture at (destX, destY).
        /// Nothing is ever drawn, so the render target is black.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            int w = (int)source.width, h = (int)source.height;
            for (int y = Math.Max(0, destY); y < Math.Min(m_Height, destY + h); y++)
                for (int x = Math.Max(0, destX); x < Math.Min(m_Width, destX + w); x++)
                {
                    int i = (y * m_Width + x) * 4;
                    pixels[i] = pixels[i + 1] = pixels[i + 2] = 0;
                    pixels[i + 3] = 255;
                }
        }

        /// <summary>Uploads the pixels to the graphics card: nothing to do here.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture() : this(0, 0, 0) { }

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        public bool Create() => true;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        /// <summary>Placeholder asset: no texture, empty rect.</summary>
        public Sprite() { }

        /// <param name="pivot">relative to the rect, (0.5, 0.5) is its centre</param>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }

        /// <summary>Local bounds in world units, with the pivot at the origin.</summary>
        public Bounds bounds
        {
            get
            {
                float w = rect.width / pixelsPerUnit, h = rect.height / pixelsPerUnit;
                var center = new Vector3(w * 0.5f - pivot.x / pixelsPerUnit, h * 0.5f - pivot.y / pixelsPerUnit, 0f);
                return new Bounds(center, new Vector3(w, h, 0f));
            }
        }
    }
}

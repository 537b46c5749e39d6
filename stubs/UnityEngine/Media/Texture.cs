// Stand-in for Unity's Texture, Texture2D, RenderTexture, Graphics (CopyTexture, Blit) and Sprite.
// Pixels live on the CPU as Color32, row 0 being the bottom row as in Unity; LoadImage flips the
// top-down rows that image files hold and EncodeTo* flips them back.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }

    public class Texture : Object
    {
        internal Color32[] pixels = new Color32[0];
        internal int w;
        internal int h;

        public int width { get { return w; } }
        public int height { get { return h; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        internal void Allocate(int width, int height)
        {
            w = width;
            h = height;
            pixels = new Color32[width * height];
        }

        internal int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % w) + w) % w;
                y = ((y % h) + h) % h;
            }
            else
            {
                x = Mathf.Clamp(x, 0, w - 1);
                y = Mathf.Clamp(y, 0, h - 1);
            }
            return y * w + x;
        }

        // Bilinear sample at texel coordinates whose centres sit at i + 0.5, clamped at the edges.
        internal Color Sample(float u, float v)
        {
            float fx = u * w - 0.5f, fy = v * h - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            int xa = Mathf.Clamp(x0, 0, w - 1), xb = Mathf.Clamp(x0 + 1, 0, w - 1);
            int ya = Mathf.Clamp(y0, 0, h - 1), yb = Mathf.Clamp(y0 + 1, 0, h - 1);
            Color bottom = Color.Lerp(pixels[ya * w + xa], pixels[ya * w + xb], tx);
            Color top = Color.Lerp(pixels[yb * w + xa], pixels[yb * w + xb], tx);
            return Color.Lerp(bottom, top, ty);
        }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            // mipChain is ignored, so only the base level exists, where Unity would also allocate
            // mip levels.
            Allocate(width, height);
        }

        Color32 Stored(Color32 c)
        {
            if (format == TextureFormat.RGB24)
            {
                c.a = 255;
            }
            return c;
        }

        public Color GetPixel(int x, int y) { return pixels[Index(x, y)]; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < w && y >= 0 && y < h)
            {
                pixels[y * w + x] = Stored(color);
            }
        }

        public Color[] GetPixels() { return Array.ConvertAll(pixels, c => (Color)c); }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Stored(colors[i]);
            }
        }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Stored(colors[i]);
            }
        }

        /// <summary>
        /// Empty: Unity uploads the CPU-side pixels to the GPU here, but in this stub every reader
        /// uses the pixel array itself, so changes show without it.
        /// </summary>
        public void Apply()
        {
        }

        // As in Unity, the contents after a resize are undefined; here they are cleared.
        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        // Copies a block of the active render texture into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            if (rt == null)
            {
                // With no active render texture Unity reads from the screen; here nothing is
                // copied.
                return;
            }
            Graphics.CopyBlock(rt, (int)source.x, (int)source.y, (int)source.width, (int)source.height, this, destX, destY);
        }

        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            bool isPng = data.Length > 3 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            format = isPng ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            Allocate(image.Width, image.Height);
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    int i = row + x * 4;
                    pixels[y * w + x] = Stored(new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]));
                }
            }
            return true;
        }

        byte[] TopDownBytes()
        {
            byte[] data = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = pixels[y * w + x];
                    int i = row + x * 4;
                    data[i] = c.r;
                    data[i + 1] = c.g;
                    data[i + 2] = c.b;
                    data[i + 3] = c.a;
                }
            }
            return data;
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(TopDownBytes(), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
                return stream.ToArray();
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public bool useMipMap { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            Allocate(width, height);
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            // Always a new texture, never a pooled one as in Unity, and ReleaseTemporary does
            // nothing.
            return new RenderTexture(width, height, 0);
        }

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            CopyBlock(src, srcX, srcY, srcWidth, srcHeight, dst, dstX, dstY);
        }

        internal static void CopyBlock(Texture src, int srcX, int srcY, int width, int height, Texture dst, int dstX, int dstY)
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int sx = srcX + x, sy = srcY + y, dx = dstX + x, dy = dstY + y;
                    if (sx >= 0 && sx < src.w && sy >= 0 && sy < src.h && dx >= 0 && dx < dst.w && dy >= 0 && dy < dst.h)
                    {
                        dst.pixels[dy * dst.w + dx] = src.pixels[sy * src.w + sx];
                    }
                }
            }
        }

        // Draws source over the whole of dest, scaled with the source's filtering.
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.h; y++)
            {
                for (int x = 0; x < dest.w; x++)
                {
                    // Always bilinear with clamped edges, whatever the source's filterMode and
                    // wrapMode, where Unity follows the source's filter mode; also, unlike Unity,
                    // dest does not become RenderTexture.active.
                    dest.pixels[y * dest.w + x] = source.Sample((x + 0.5f) / dest.w, (y + 0.5f) / dest.h);
                }
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            // Keeps only texture and rect: pivot, pixelsPerUnit, extrude and meshType are dropped
            // and border stays zero, where Unity keeps them on the sprite.
            return new Sprite { texture = texture, rect = rect };
        }
    }
}

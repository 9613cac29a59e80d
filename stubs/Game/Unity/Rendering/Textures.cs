// Stand-in for Unity's textures: Texture2D keeps CPU pixels (dropped by makeNoLongerReadable) and the
// copy the GPU would hold, RenderTexture keeps pixels, Graphics.Blit samples a texture into a render
// texture, ImageConversion.LoadImage decodes PNGs, plus Sprite, SystemInfo and the texture enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { Default = 0, sRGB = 2 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }

    /// <summary>Every texture here stores 8 bits per channel.</summary>
    public class Texture : Object
    {
        protected int widthValue, heightValue;

        public int width => widthValue;
        public int height => heightValue;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;

        /// <summary>The pixels a shader would sample, row-major from the bottom row.</summary>
        internal virtual Color[] GpuPixels => null;

        /// <summary>Samples the GPU copy at a UV as a shader would: nearest for Point, bilinear otherwise.</summary>
        internal Color Sample(float u, float v)
        {
            Color[] px = GpuPixels;
            int w = width, h = height;
            if (px == null || w <= 0 || h <= 0) return Color.clear;
            float x = u * w - 0.5f, y = v * h - 0.5f;
            if (filterMode == FilterMode.Point) return px[Wrap(Mathf.RoundToInt(x), w) + Wrap(Mathf.RoundToInt(y), h) * w];
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(px[Wrap(x0, w) + Wrap(y0, h) * w], px[Wrap(x0 + 1, w) + Wrap(y0, h) * w], fx);
            Color top = Color.Lerp(px[Wrap(x0, w) + Wrap(y0 + 1, h) * w], px[Wrap(x0 + 1, w) + Wrap(y0 + 1, h) * w], fx);
            return Color.Lerp(bottom, top, fy);
        }

        private int Wrap(int i, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat) return ((i % size) + size) % size;
            return i < 0 ? 0 : i >= size ? size - 1 : i;
        }

        internal static Color Quantize(Color c) => new Color(Q(c.r), Q(c.g), Q(c.b), Q(c.a));

        private static float Q(float f) => Mathf.Round(Mathf.Clamp01(f) * 255f) / 255f;
    }

    public class Texture2D : Texture
    {
        private Color[] cpu;
        private Color[] gpu;

        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true, bool linear = false)
        {
            Resize(width, height);
        }

        internal override Color[] GpuPixels => gpu;

        private void Resize(int w, int h)
        {
            widthValue = Math.Max(1, w);
            heightValue = Math.Max(1, h);
            cpu = new Color[widthValue * heightValue];
            gpu = new Color[cpu.Length];
        }

        private void CheckReadable()
        {
            if (cpu == null) throw new UnityException("Texture '" + name + "' is not readable, the memory for it is not accessible from scripts.");
        }

        public Color[] GetPixels()
        {
            CheckReadable();
            return (Color[])cpu.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length < cpu.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < cpu.Length; i++) cpu[i] = Quantize(colors[i]);
        }

        /// <summary>Copies a block of RenderTexture.active (origin bottom left) into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            CheckReadable();
            RenderTexture from = RenderTexture.active;
            if (!from) return;
            int sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int fx = sx + x, fy = sy + y, tx = destX + x, ty = destY + y;
                    if (fx < 0 || fy < 0 || fx >= from.width || fy >= from.height) continue;
                    if (tx < 0 || ty < 0 || tx >= widthValue || ty >= heightValue) continue;
                    cpu[tx + ty * widthValue] = Quantize(from.pixels[fx + fy * from.width]);
                }
        }

        /// <summary>Uploads the CPU pixels; makeNoLongerReadable drops them, after which reads throw.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            CheckReadable();
            gpu = (Color[])cpu.Clone();
            if (makeNoLongerReadable) cpu = null;
        }

        internal void Load(int w, int h, Color[] pixels, bool markNonReadable)
        {
            Resize(w, h);
            if (pixels != null)
                for (int i = 0; i < cpu.Length; i++) cpu[i] = Quantize(pixels[i]);
            Apply(true, markNonReadable);
        }

        protected override void OnCloned()
        {
            if (cpu != null) cpu = (Color[])cpu.Clone();
            gpu = (Color[])gpu.Clone();
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> freeTemporaries = new List<RenderTexture>();

        internal Color[] pixels;

        public static RenderTexture active { get; set; }

        private RenderTexture(int width, int height)
        {
            widthValue = Math.Max(1, width);
            heightValue = Math.Max(1, height);
            pixels = new Color[widthValue * heightValue];
        }

        internal override Color[] GpuPixels => pixels;

        /// <summary>Reuses a released texture of the same size (cleared), else makes one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            RenderTexture rt = freeTemporaries.Find(t => t.width == width && t.height == height);
            if (rt == null) return new RenderTexture(width, height) { name = "TempBuffer " + width + "x" + height };
            freeTemporaries.Remove(rt);
            Array.Clear(rt.pixels, 0, rt.pixels.Length);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp && !freeTemporaries.Contains(temp)) freeTemporaries.Add(temp);
        }
    }

    public static class Graphics
    {
        /// <summary>Samples source over the whole of dest (texel centres) and makes dest the active target.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (!dest) return;
            int w = dest.width, h = dest.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    dest.pixels[x + y * w] = Texture.Quantize(source ? source.Sample((x + 0.5f) / w, (y + 0.5f) / h) : Color.clear);
            RenderTexture.active = dest;
        }
    }

    public static class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Vulkan;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        private Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            texture ? new Sprite { texture = texture } : null;
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Sizes the texture from the PNG header and decodes 8-bit RGB/RGBA non-interlaced images; other PNGs leave
        /// a blank texture of the header's size. Returns false for data that is not a PNG.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (tex == null || data == null || data.Length < 33) return false;
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            for (int i = 0; i < 8; i++)
                if (data[i] != signature[i]) return false;

            int width = 0, height = 0, bitDepth = 0, colorType = 0, interlace = 0;
            var idat = new MemoryStream();
            for (int pos = 8; pos + 8 <= data.Length;)
            {
                int length = BigEndian(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (length < 0 || start + length > data.Length) break;
                if (type == "IHDR")
                {
                    width = BigEndian(data, start);
                    height = BigEndian(data, start + 4);
                    bitDepth = data[start + 8];
                    colorType = data[start + 9];
                    interlace = data[start + 12];
                }
                else if (type == "IDAT") idat.Write(data, start, length);
                else if (type == "IEND") break;
                pos = start + length + 4;
            }
            if (width <= 0 || height <= 0) return false;

            Color[] pixels = null;
            if (bitDepth == 8 && (colorType == 2 || colorType == 6) && interlace == 0)
            {
                try
                {
                    pixels = Decode(idat.ToArray(), width, height, colorType == 6 ? 4 : 3);
                }
                catch (Exception)
                {
                    pixels = null;
                }
            }
            tex.Load(width, height, pixels, markNonReadable);
            return true;
        }

        private static int BigEndian(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];

        private static Color[] Decode(byte[] zlib, int width, int height, int bpp)
        {
            int stride = width * bpp;
            var raw = new byte[height * (stride + 1)];
            // The zlib stream is a 2-byte header, raw deflate data and a checksum.
            using (var inflate = new DeflateStream(new MemoryStream(zlib, 2, zlib.Length - 2), CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = inflate.Read(raw, read, raw.Length - read)) > 0) read += n;
                if (read < raw.Length) return null;
            }

            var pixels = new Color[width * height];
            var previous = new byte[stride];
            var row = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                int filter = raw[y * (stride + 1)];
                Buffer.BlockCopy(raw, y * (stride + 1) + 1, row, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? row[i - bpp] : 0, b = previous[i], c = i >= bpp ? previous[i - bpp] : 0;
                    int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    row[i] = (byte)(row[i] + add);
                }
                // PNG rows run top down; Unity's rows start at the bottom.
                int target = (height - 1 - y) * width;
                for (int x = 0; x < width; x++)
                {
                    int o = x * bpp;
                    pixels[target + x] = new Color(row[o] / 255f, row[o + 1] / 255f, row[o + 2] / 255f, bpp == 4 ? row[o + 3] / 255f : 1f);
                }
                var swap = previous;
                previous = row;
                row = swap;
            }
            return pixels;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, Vulkan = 21 }

    public enum ShadowCastingMode { Off, On }
}

/*
 * Builds recoloured copies of skin textures, plus small helpers around them. Recolor blits any
 * texture into a temporary ARGB32 render target and reads it back into a readable RGBA32
 * Texture2D. It passes each pixel, with its texel-centre UV, to a mapping function such as
 * LavenderMap, then uploads a new texture that is no longer CPU-readable. The two averaging
 * helpers shrink a texture to 64x64 the same way to estimate brightness or tint, and
 * CreateSkinIcon draws the four-colour picker swatch. Every GPU path restores the previously
 * active render target, releases the temporary one, and returns a neutral value when there is no
 * graphics device.
 */
namespace ArbiterRework
{
    internal static class SkinRecolor
    {
        /// <summary>
        /// These are the gradient stops for LavenderMap: dark end at 0, Lavender at 0.45, soft
        /// white at 1.
        /// </summary>
        internal static readonly UnityEngine.Color DeepLavender = new UnityEngine.Color(0.36f, 0.29f, 0.55f);
        internal static readonly UnityEngine.Color Lavender = new UnityEngine.Color(0.72f, 0.62f, 0.92f);
        internal static readonly UnityEngine.Color SoftWhite = new UnityEngine.Color(0.97f, 0.96f, 1f);
        internal static readonly UnityEngine.Color AccentYellow = new UnityEngine.Color(1f, 0.85f, 0.2f);

        /// <summary>Simple per-pixel hook; no UV piece map.</summary>
        internal static UnityEngine.Texture2D Recolor(UnityEngine.Texture source, string newName,
            System.Func<UnityEngine.Color, UnityEngine.Color> map)
        {
            // Wraps a colour-only map; the UV arguments are ignored.
            return Recolor(source, newName, (c, u, v) => map(c));
        }

        /// <summary>
        /// Returns null for a missing source, a Null graphics device, or any exception. On success
        /// the caller owns the new texture.
        /// </summary>
        internal static UnityEngine.Texture2D Recolor(UnityEngine.Texture source, string newName,
            System.Func<UnityEngine.Color, float, float, UnityEngine.Color> map)
        {
            if (!source || UnityEngine.SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return null;
            }

            var width = source.width;
            var height = source.height;
            // ReadPixels reads from RenderTexture.active, so the current target is saved here and
            // restored in finally.
            var previousTarget = UnityEngine.RenderTexture.active;

            // GPUs can hand back float or compressed pixels here. Normalise
            // the source to ARGB32 and remap those colours, never relying
            // on the source's native storage layout.
            var staging = UnityEngine.RenderTexture.GetTemporary(
                width, height, 0,
                UnityEngine.RenderTextureFormat.ARGB32,
                UnityEngine.RenderTextureReadWrite.sRGB);

            try
            {
                UnityEngine.Graphics.Blit(source, staging);
                UnityEngine.RenderTexture.active = staging;

                // The copy is created with a mip chain and sRGB sampling (linear false), so Apply
                // can rebuild mips for the recoloured image.
                var copy = new UnityEngine.Texture2D(width, height, UnityEngine.TextureFormat.RGBA32, true, false);
                copy.ReadPixels(new UnityEngine.Rect(0, 0, width, height), 0, 0);

                var pixels = copy.GetPixels();

                for (var y = 0; y < height; y++)
                {
                    // These are texel-centre coordinates. With height 1024, row 0 gives v =
                    // 0.5/1024, about 0.0005. GetPixels is row-major from the bottom row, which
                    // matches index = y * width + x.
                    var v = (y + 0.5f) / height;

                    for (var x = 0; x < width; x++)
                    {
                        var index = y * width + x;
                        pixels[index] = map(pixels[index], (x + 0.5f) / width, v);
                    }
                }

                copy.SetPixels(pixels);
                copy.name = newName;
                copy.wrapMode = source.wrapMode;
                copy.filterMode = source.filterMode;
                copy.anisoLevel = source.anisoLevel;
                // makeNoLongerReadable drops the CPU-side pixel copy. After this, GetPixels on the
                // returned texture throws.
                copy.Apply(updateMipmaps: true, makeNoLongerReadable: true);

                return copy;
            }
            catch (System.Exception ex)
            {
                ReworkPlugin.Log("Skin recolor failed for " + newName + ": " + ex.Message);
                return null;
            }
            finally
            {
                UnityEngine.RenderTexture.active = previousTarget;
                UnityEngine.RenderTexture.ReleaseTemporary(staging);
            }
        }

        /// <summary>
        /// Keeps the metal trim and the screen, recolours the remaining paint
        /// along a lavender gradient by luminance.
        /// </summary>
        internal static System.Func<UnityEngine.Color, UnityEngine.Color> LavenderMap(bool invertLuminance)
        {
            // Pure greys have saturation 0, so they pass both keep-tests. A mid-grey with
            // luminance 0.2 maps to Lerp(DeepLavender, Lavender, 0.44). Inverted, the same grey
            // gives gradient 0.8 and maps to Lerp(Lavender, SoftWhite, 0.64).
            return c =>
            {
                UnityEngine.Color.RGBToHSV(c, out var hue, out var saturation, out var value);

                // The metal trim's warm highlight.
                var brassHighlight = hue >= 0.09f && hue <= 0.20f && saturation >= 0.35f && value >= 0.30f;

                if (brassHighlight)
                {
                    return c;
                }

                // The screen's dark olive base, which would otherwise read as mud.
                var screenDark = hue <= 0.09f && saturation >= 0.12f && saturation <= 0.60f && value >= 0.55f;

                if (screenDark)
                {
                    return c;
                }

                // These are Rec. 709 luma weights applied to the sRGB-stored values. The weights
                // sum to 1, so a grey's luminance equals its channel value.
                var luminance = UnityEngine.Mathf.Clamp01(0.2126f * c.r + 0.7152f * c.g + 0.0722f * c.b);
                var gradient = invertLuminance ? 1f - luminance : luminance;

                var mapped = gradient < 0.45f
                    ? UnityEngine.Color.Lerp(DeepLavender, Lavender, gradient / 0.45f)
                    : UnityEngine.Color.Lerp(Lavender, SoftWhite, (gradient - 0.45f) / 0.55f);

                // The source alpha is kept so transparency masks survive the recolour.
                mapped.a = c.a;
                return mapped;
            };
        }

        /// <summary>Average luminance of the colourable mesh paint, ignoring the metal trim.</summary>
        internal static float AverageRecolorableLuminance(UnityEngine.Texture source)
        {
            // Falls back to 0.5, the middle of the luminance range, when nothing can be sampled.
            if (!source || UnityEngine.SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return 0.5f;
            }

            const int size = 64;
            var previousTarget = UnityEngine.RenderTexture.active;
            var staging = UnityEngine.RenderTexture.GetTemporary(size, size, 0,
                UnityEngine.RenderTextureFormat.ARGB32, UnityEngine.RenderTextureReadWrite.sRGB);

            try
            {
                UnityEngine.Graphics.Blit(source, staging);
                UnityEngine.RenderTexture.active = staging;

                var copy = new UnityEngine.Texture2D(size, size, UnityEngine.TextureFormat.RGBA32, false, false);
                copy.ReadPixels(new UnityEngine.Rect(0, 0, size, size), 0, 0);

                var total = 0f;
                var count = 0;

                foreach (var pixel in copy.GetPixels())
                {
                    UnityEngine.Color.RGBToHSV(pixel, out var hue, out var saturation, out var value);

                    // These use the same HSV tests as LavenderMap, so the average covers exactly
                    // the pixels that map would recolour. It falls back to 0.5 if every sample is
                    // excluded.
                    var metalTrim = hue >= 0.09f && hue <= 0.20f && saturation >= 0.35f && value >= 0.30f;
                    var screenDark = hue <= 0.09f && saturation >= 0.12f && saturation <= 0.60f && value >= 0.55f;

                    if (!metalTrim && !screenDark)
                    {
                        total += 0.2126f * pixel.r + 0.7152f * pixel.g + 0.0722f * pixel.b;
                        count++;
                    }
                }

                // The 64x64 copy is temporary and destroyed here; only the average leaves this
                // method.
                UnityEngine.Object.Destroy(copy);
                return count > 0 ? total / count : 0.5f;
            }
            finally
            {
                UnityEngine.RenderTexture.active = previousTarget;
                UnityEngine.RenderTexture.ReleaseTemporary(staging);
            }
        }

        /// <summary>
        /// Average of the bright pixels, normalised to full brightness.
        /// </summary>
        internal static UnityEngine.Color AverageBrightColor(UnityEngine.Texture source)
        {
            if (!source || UnityEngine.SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return UnityEngine.Color.white;
            }

            const int size = 64;
            var previousTarget = UnityEngine.RenderTexture.active;
            var staging = UnityEngine.RenderTexture.GetTemporary(size, size, 0,
                UnityEngine.RenderTextureFormat.ARGB32, UnityEngine.RenderTextureReadWrite.sRGB);

            try
            {
                UnityEngine.Graphics.Blit(source, staging);
                UnityEngine.RenderTexture.active = staging;

                var copy = new UnityEngine.Texture2D(size, size, UnityEngine.TextureFormat.RGBA32, false, false);
                copy.ReadPixels(new UnityEngine.Rect(0, 0, size, size), 0, 0);

                var total = UnityEngine.Color.black;
                var count = 0;

                foreach (var pixel in copy.GetPixels())
                {
                    // A pixel counts as bright when any channel exceeds 0.25. For example, (0.3,
                    // 0.1, 0.1) counts, while (0.2, 0.2, 0.2) does not.
                    if (pixel.maxColorComponent > 0.25f)
                    {
                        total += pixel;
                        count++;
                    }
                }

                UnityEngine.Object.Destroy(copy);
                // The average's hue is kept and its brightness discarded. For example, (0.4, 0.2,
                // 0.1) becomes (1, 0.5, 0.25, 1).
                return count > 0 ? Normalized(total / count) : UnityEngine.Color.white;
            }
            finally
            {
                UnityEngine.RenderTexture.active = previousTarget;
                UnityEngine.RenderTexture.ReleaseTemporary(staging);
            }
        }

        internal static UnityEngine.Color Normalized(UnityEngine.Color c)
        {
            var max = UnityEngine.Mathf.Max(c.r, UnityEngine.Mathf.Max(c.g, c.b));

            // Near-black input returns white instead of dividing by a tiny maximum. Alpha is
            // always 1.
            return max > 0.0001f
                ? new UnityEngine.Color(c.r / max, c.g / max, c.b / max, 1f)
                : UnityEngine.Color.white;
        }

        /// <summary>
        /// A preview icon divided into four triangles, one colour per edge,
        /// for skin picker rows.
        /// </summary>
        internal static UnityEngine.Sprite CreateSkinIcon(UnityEngine.Color top, UnityEngine.Color right,
            UnityEngine.Color bottom, UnityEngine.Color left)
        {
            // Each pixel goes to the edge its offset from the centre leans toward. A tie (|dx| ==
            // |dy|) goes to top or bottom. For example, pixel (100, 70) has dx 36 and dy 6, so it
            // is "right". Pixel (10, 10) has dx and dy both -54, so it ties to "bottom". Texture
            // rows start at the bottom, which is why dy > 0 is "top".
            var texture = new UnityEngine.Texture2D(128, 128, UnityEngine.TextureFormat.RGBA32, false, false);
            var pixels = new UnityEngine.Color[128 * 128];

            for (var y = 0; y < 128; y++)
            {
                for (var x = 0; x < 128; x++)
                {
                    var dx = x - 64;
                    var dy = y - 64;

                    pixels[y * 128 + x] = System.Math.Abs(dx) > System.Math.Abs(dy)
                        ? (dx > 0 ? right : left)
                        : (dy > 0 ? top : bottom);
                }
            }

            texture.SetPixels(pixels);
            texture.wrapMode = UnityEngine.TextureWrapMode.Clamp;
            texture.Apply();

            return UnityEngine.Sprite.Create(texture, new UnityEngine.Rect(0, 0, 128, 128),
                new UnityEngine.Vector2(0.5f, 0.5f));
        }
    }
}

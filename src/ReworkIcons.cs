/*
 * Turns embedded PNG resources into Sprites on demand. Each property passes its own static field
 * by ref, so Load fills that cache on the first successful read. A missing resource or a failure
 * returns null and is tried again on the next access.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace ArbiterRework
{
    // Skill icons embedded in the DLL as PNG resources, loaded on first use and cached.
    static class ReworkIcons
    {
        static Sprite fairyAssault;
        static Sprite teaTime;

        internal static Sprite FairyAssault => Load("FairyAssault.png", ref fairyAssault);
        internal static Sprite TeaTime => Load("TeaTime.png", ref teaTime);

        static Sprite Load(string fileName, ref Sprite cache)
        {
            if (cache) return cache;

            try
            {
                // The manifest name is the fixed prefix plus the file name, e.g.
                // "ArbiterRework.Icons.TeaTime.png".
                using (Stream stream = Assembly.GetExecutingAssembly()
                           .GetManifestResourceStream("ArbiterRework.Icons." + fileName))
                {
                    if (stream == null)
                    {
                        ReworkPlugin.Log("Icon missing from the DLL: " + fileName);
                        return null;
                    }

                    byte[] png = new byte[stream.Length];
                    // Read can return fewer bytes than requested, so the loop keeps reading from
                    // the returned offset until the buffer is full.
                    for (int offset = 0; offset < png.Length;)
                        offset += stream.Read(png, offset, png.Length - offset);

                    // LoadImage replaces the initial 2×2 size with the PNG's own dimensions;
                    // mipmaps are enabled.
                    Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                    texture.LoadImage(png);
                    texture.wrapMode = TextureWrapMode.Clamp;
                    texture.name = Path.GetFileNameWithoutExtension(fileName);
                    // The sprite covers the whole texture, pivots at its centre and uses 100
                    // pixels per unit.
                    cache = Sprite.Create(texture,
                        new Rect(0f, 0f, texture.width, texture.height),
                        new Vector2(0.5f, 0.5f), 100f);
                    cache.name = texture.name;
                    return cache;
                }
            }
            catch (System.Exception e)
            {
                ReworkPlugin.Log("Couldn't load icon " + fileName + ": " + e.Message);
                return null;
            }
        }
    }
}

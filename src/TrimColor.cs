/*
 * Picks an effect colour that matches a skin's trim from its material's emission. Rainbow
 * materials return a hue that cycles over time. Other materials multiply _EmColor by the average
 * bright colour of _EmTex, normalize the result and cache it per material. Missing materials or
 * models fall back to FxUtil.EnergyColor.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    internal static class TrimColor
    {
        private static readonly int EmColor = Shader.PropertyToID("_EmColor");
        private static readonly int EmTex = Shader.PropertyToID("_EmTex");
        private static readonly Dictionary<Material, Color> cache = new Dictionary<Material, Color>();
        private const float RainbowCycleSeconds = 6f;

        internal static bool IsRainbow(Material material)
            => material && material.name.StartsWith("matArbiterRainbow");

        /// <summary>
        /// Hue wraps every six seconds at full saturation and value: at 9 s the hue is 0.5.
        /// </summary>
        internal static Color Rainbow => Color.HSVToRGB(Mathf.Repeat(Time.time / RainbowCycleSeconds, 1f), 1f, 1f);

        internal static Color Of(Material material)
        {
            if (!material) return FxUtil.EnergyColor;
            // Rainbow is checked before the cache, so its colour is never stored and keeps
            // changing.
            if (IsRainbow(material)) return Rainbow;
            if (cache.TryGetValue(material, out Color value)) return value;
            // Materials without _EmColor cache the fallback colour.
            value = FxUtil.EnergyColor;
            if (material.HasProperty(EmColor))
            {
                Color emission = material.GetColor(EmColor);
                Color modulation = material.HasProperty(EmTex)
                    ? SkinRecolor.AverageBrightColor(material.GetTexture(EmTex))
                    : Color.white;
                value = SkinRecolor.Normalized(new Color(emission.r * modulation.r, emission.g * modulation.g, emission.b * modulation.b));
            }
            cache[material] = value;
            return value;
        }

        internal static Color Of(CharacterModel model)
        {
            // Only the first base renderer's shared material is sampled.
            if (!model || model.baseRendererInfos == null || model.baseRendererInfos.Length == 0) return FxUtil.EnergyColor;
            Renderer r = model.baseRendererInfos[0].renderer;
            return Of(r ? r.sharedMaterial : null);
        }
    }
}

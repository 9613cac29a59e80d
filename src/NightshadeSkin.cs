/*
 * Builds the Nightshade alternate skin and appends it to An Arbiter's skin list. Add checks for a
 * usable skin controller and model, then copies the base renderer infos. It gives the first entry
 * a material made by CreateMaterial, wraps the result in a SkinDef with a generated icon, and
 * reuses the base skin's mesh replacements. CreateMaterial passes the albedo and emission textures
 * through SkinRecolor.Recolor with MapAlbedo and MapEmission. MapAlbedo sends trim to purple,
 * leaves warm highlights alone and grades everything else through Shade onto one of the two colour
 * ramps.
 */
using System.Linq;
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    // An alternate skin that trades her base colours for deep black and purple.
    // Mesh, bones and animations stay shared with the base skin, so only the
    // first renderer's material gets a copy.
    internal static class NightshadeSkin
    {
        /// <summary>
        /// Four-stop ramp from darkest to lightest that Shade walks by luminance; the order of the
        /// entries must stay ascending. Entry 1 also tints the icon.
        /// </summary>
        private static readonly Color[] BlackShades =
        {
            new Color(0.02f, 0.015f, 0.030f),
            new Color(0.05f, 0.040f, 0.065f),
            new Color(0.09f, 0.070f, 0.110f),
            new Color(0.13f, 0.110f, 0.160f)
        };

        /// <summary>
        /// The cape's ramp. Its first stop equals BlackShades[0], so the darkest cape pixels match
        /// the darkest body pixels.
        /// </summary>
        private static readonly Color[] PurpleShades =
        {
            new Color(0.02f, 0.015f, 0.030f),
            new Color(0.20f, 0.070f, 0.320f),
            new Color(0.30f, 0.120f, 0.470f),
            new Color(0.40f, 0.170f, 0.620f)
        };

        private static readonly Color TrimPurple = new Color(0.28f, 0.09f, 0.45f);
        private static readonly Color Glow = new Color(0.42f, 0.10f, 0.78f);

        internal static void Add(Transform model)
        {
            if (!model) return;

            ModelSkinController skins = model.GetComponent<ModelSkinController>();
            CharacterModel charModel = model.GetComponent<CharacterModel>();
            // The first existing skin is the template, so an empty or missing skin array stops
            // here with a log and leaves the controller untouched.
            if (!skins || skins.skins == null || skins.skins.Length == 0 || !charModel)
            {
                ReworkPlugin.Log("Arbiter has no skins to copy; the Nightshade skin was not added.");
                return;
            }

            SkinDef copyFrom = skins.skins[0];
            // The new skin works on this copied array, and only its first renderer entry gets the
            // new material. An empty renderer list exits without adding a skin.
            CharacterModel.RendererInfo[] infos = (CharacterModel.RendererInfo[])charModel.baseRendererInfos.Clone();
            if (infos.Length == 0) return;
            infos[0].defaultMaterial = CreateMaterial();

            Sprite icon = SkinRecolor.CreateSkinIcon(PurpleShades[3], BlackShades[1], PurpleShades[1], Glow);
            SkinDef dark = RiskOfRuinaMod.Modules.Skins.CreateSkinDef(
                "COF_ARBITER_BODY_NIGHTSHADE_SKIN_NAME", icon, infos, charModel.mainSkinnedMeshRenderer, model.gameObject);

            dark.meshReplacements = copyFrom.meshReplacements;
            // Parameters are built from the new skin only when the template skin has them, and are
            // named after it with a "_Params" suffix.
            if (copyFrom.skinDefParams)
            {
                dark.skinDefParams = SkinDefParams.FromSkinDef(dark);
                dark.skinDefParams.name = dark.name + "_Params";
            }

            // Append builds a new array, so the new skin's index is the previous skin count.
            skins.skins = skins.skins.Append(dark).ToArray();
        }

        private static Material CreateMaterial()
        {
            // The clone's name is changed next so it can be told apart from the base material.
            Material material = RiskOfRuinaMod.Modules.Asset.CreateMaterial("matArbiter", 0.8f, Color.yellow);
            material.name = "matArbiterNightshade";

            Texture2D albedo = SkinRecolor.Recolor(
                material.GetTexture("_MainTex"), "texArbiterNightshade", MapAlbedo);
            Texture2D emission = SkinRecolor.Recolor(
                material.GetTexture("_EmTex"), "texArbiterNightshadeEmit", MapEmission);

            // Recolor can return null. Without a recoloured albedo the material is tinted with
            // BlackShades[2] through _Color instead.
            if (albedo)
            {
                material.SetTexture("_MainTex", albedo);
            }
            else
            {
                material.SetColor("_Color", BlackShades[2]);
            }

            if (emission) material.SetTexture("_EmTex", emission);
            // The emission colour is set even when the emission texture could not be recoloured.
            material.SetColor("_EmColor", Glow);

            return material;
        }

        private static Color MapAlbedo(Color c, float u, float v)
        {
            // Hue, saturation and value all come out in the 0 to 1 range.
            Color.RGBToHSV(c, out float hue, out float saturation, out float value);

            // Saturated gold-to-amber pixels (straps and armor plating) go to the
            // trim purple.
            if (hue >= 0.09f && hue <= 0.20f && saturation >= 0.35f && value >= 0.3f)
            {
                return new Color(TrimPurple.r, TrimPurple.g, TrimPurple.b, c.a);
            }
            // Bright reds and oranges of moderate saturation stay as they are.
            if (hue <= 0.09f && saturation >= 0.12f && saturation <= 0.6f && value >= 0.55f)
            {
                return c;
            }

            // Grade by luminance onto the purple ramp for the cape, black otherwise.
            float lum = 0.2126f * c.r + 0.7152f * c.g + 0.0722f * c.b;
            // UvPieceMask.IsCape picks the ramp from the pixel's texture coordinates, so the same
            // luminance can come out purple on the cape and black elsewhere.
            Color shaded = Shade(UvPieceMask.IsCape(u, v) ? PurpleShades : BlackShades, lum);
            shaded.a = c.a;
            return shaded;
        }

        private static Color Shade(Color[] shades, float lum)
        {
            // Three bands: 0 to 0.13 blends stops 0 to 1, 0.13 to 0.21 blends stops 1 to 2, and
            // 0.21 upward blends stops 2 to 3. Example: lum 0.17 gives (0.17 − 0.13) / 0.08 = 0.5,
            // halfway between stops 1 and 2.
            if (lum < 0.13f) return Color.Lerp(shades[0], shades[1], lum / 0.13f);
            if (lum < 0.21f) return Color.Lerp(shades[1], shades[2], (lum - 0.13f) / 0.08f);
            // Anything at or above 0.29 clamps to the lightest stop.
            return Color.Lerp(shades[2], shades[3], Mathf.Clamp01((lum - 0.21f) / 0.08f));
        }

        private static Color MapEmission(Color c)
        {
            // Keeps only the brightness of each glow pixel and drops its hue. Example: (0.9, 0.2,
            // 0.5) becomes a 0.9 grey with the original alpha.
            float level = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
            return new Color(level, level, level, c.a);
        }
    }
}

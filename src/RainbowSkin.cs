/*
 * Builds the Rainbow alternate skin and appends it to An Arbiter's skin list, in the same steps as
 * the Nightshade skin. Add checks the controller and model, copies the base renderer infos and
 * swaps the first entry's material for CreateMaterial's recolour. It then creates the SkinDef with
 * a red, green, blue and gold icon and appends it. CreateMaterial recolours the albedo through
 * MapAlbedo, which whitens gold trim only, and the emission through MapEmission, which greys it.
 */
using System.Linq;
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    // An always-available skin, no setup required: a copy of the base material
    // with its gold trim turned white and its glow flattened to gray.
    internal static class RainbowSkin
    {
        /// <summary>
        /// The name given to this skin's material clone.
        /// </summary>
        internal const string MaterialName = "matArbiterRainbow";

        private static readonly Color TrimWhite = new Color(0.85f, 0.85f, 0.85f);

        internal static void Add(Transform model)
        {
            if (!model) return;

            ModelSkinController skins = model.GetComponent<ModelSkinController>();
            CharacterModel charModel = model.GetComponent<CharacterModel>();
            // With no template skin or no CharacterModel, the skin is skipped with a log and the
            // controller keeps its current skins.
            if (!skins || skins.skins == null || skins.skins.Length == 0 || !charModel)
            {
                ReworkPlugin.Log("Arbiter has no skins to copy; the Rainbow skin was not added.");
                return;
            }

            SkinDef copyFrom = skins.skins[0];

            // Clone instead of sharing the live renderer's material so her normal skin
            // keeps looking like herself, and hand the clone a recolored albedo.
            CharacterModel.RendererInfo[] infos = (CharacterModel.RendererInfo[])charModel.baseRendererInfos.Clone();
            // An empty renderer list exits before any material or skin is created.
            if (infos.Length == 0) return;
            infos[0].defaultMaterial = CreateMaterial();

            Sprite icon = SkinRecolor.CreateSkinIcon(Color.red, Color.green, Color.blue, new Color(1f, 0.85f, 0f));
            SkinDef rainbow = RiskOfRuinaMod.Modules.Skins.CreateSkinDef(
                "COF_ARBITER_BODY_RAINBOW_SKIN_NAME", icon, infos, charModel.mainSkinnedMeshRenderer, model.gameObject);

            // Reuse the base skin's mesh replacements, since the mesh replacement
            // list is part of the skin not the material.
            rainbow.meshReplacements = copyFrom.meshReplacements;
            // Parameters are only created when the template skin has them, and are named after the
            // new skin with a "_Params" suffix.
            if (copyFrom.skinDefParams)
            {
                rainbow.skinDefParams = SkinDefParams.FromSkinDef(rainbow);
                rainbow.skinDefParams.name = rainbow.name + "_Params";
            }

            // Append returns a new array, so the Rainbow skin goes after every skin already
            // present.
            skins.skins = skins.skins.Append(rainbow).ToArray();
        }

        private static Material CreateMaterial()
        {
            Material material = RiskOfRuinaMod.Modules.Asset.CreateMaterial("matArbiter", 0.8f, Color.red);
            material.name = MaterialName;

            Texture2D albedo = SkinRecolor.Recolor(material.GetTexture("_MainTex"), "texArbiterRainbow", MapAlbedo);
            Texture2D emission = SkinRecolor.Recolor(material.GetTexture("_EmTex"), "texArbiterRainbowEmit", MapEmission);

            // If either recolour returns null, that slot keeps the texture from the base material.
            // No tint fallback is applied here.
            if (albedo) material.SetTexture("_MainTex", albedo);
            if (emission) material.SetTexture("_EmTex", emission);

            return material;
        }

        private static Color MapAlbedo(Color c)
        {
            // Hue, saturation and value all come out in the 0 to 1 range.
            Color.RGBToHSV(c, out float hue, out float saturation, out float value);
            // Saturated gold-to-amber pixels (straps and armor plating) turn white.
            if (hue >= 0.09f && hue <= 0.20f && saturation >= 0.35f && value >= 0.3f)
            {
                return new Color(TrimWhite.r, TrimWhite.g, TrimWhite.b, c.a);
            }
            return c;
        }

        private static Color MapEmission(Color c)
        {
            // Flatten the glow to gray at the level of its brightest channel.
            float level = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
            // Example: (0.9, 0.2, 0.5) becomes a 0.9 grey. Alpha is untouched.
            return new Color(level, level, level, c.a);
        }
    }
}

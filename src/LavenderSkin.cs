/*
 * Adds a second, recoloured skin to the character. It copies the model's base renderer infos,
 * gives the first renderer a new material whose texture is recoloured to a lavender palette with a
 * pale yellow emission, and builds a SkinDef that reuses the first skin's mesh replacements. The
 * new skin is appended to the controller's list, so the existing skins keep their indices.
 */
using System.Linq;
using R2API;
using RiskOfRuinaMod.Modules;
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    // A second, palette-swapped skin: the stock skin's renderers copied onto a material with the
    // texture recoloured pastel and a soft yellow glow emission. A new skin needs a unique name
    // token; the mesh replacements come from the stock skin.
    internal static class LavenderSkin
    {
        // A neutral dim base: tinting also multiplies the texture, so greys stay grey and the
        // palette map's own brightness survives.
        private const float FabricShade = 0.97f;

        internal static void Add(Transform model)
        {
            if (!model)
            {
                return;
            }

            ModelSkinController controller = model.GetComponent<ModelSkinController>();
            CharacterModel character = model.GetComponent<CharacterModel>();
            // Logs the reason and adds nothing when there is no controller, no skins, or no
            // CharacterModel.
            if (!controller || controller.skins == null || controller.skins.Length == 0 || !character)
            {
                ReworkPlugin.Log("Arbiter has no skins to copy; the Lavender skin was not added.");
                return;
            }

            SkinDef stock = controller.skins[0];
            // Clone copies the array of RendererInfo structs, so changing a material below leaves
            // the model's base renderer infos unchanged.
            CharacterModel.RendererInfo[] rendererInfos = (CharacterModel.RendererInfo[])character.baseRendererInfos.Clone();
            if (rendererInfos.Length == 0)
            {
                return;
            }

            // Only the first renderer gets the new material. The other renderers keep their base
            // materials.
            rendererInfos[0].defaultMaterial = CreateMaterial();

            Sprite icon = SkinRecolor.CreateSkinIcon(SkinRecolor.SoftWhite, SkinRecolor.Lavender, SkinRecolor.DeepLavender, SkinRecolor.AccentYellow);
            SkinDef skin = Skins.CreateSkinDef("COF_ARBITER_BODY_LAVENDER_SKIN_NAME", icon, rendererInfos, character.mainSkinnedMeshRenderer, model.gameObject);
            skin.meshReplacements = stock.meshReplacements;
            // Parameters are built only when the stock skin uses them, and they are named after
            // the new skin.
            if (stock.skinDefParams)
            {
                skin.skinDefParams = SkinDefParams.FromSkinDef(skin);
                skin.skinDefParams.name = skin.name + "_Params";
            }

            controller.skins = controller.skins.Append(skin).ToArray();
        }

        private static readonly Color PastelGlow = new Color(1f, 0.93f, 0.62f);

        private static Material CreateMaterial()
        {
            // The stock material supplies the fabric shading and channel layout; its colour is
            // replaced by the recoloured texture.
            Material material = Asset.CreateMaterial("matArbiter", 0.8f, Color.yellow);
            material.name = "matArbiterLavender";

            Texture stock = material.GetTexture("_MainTex");
            // The average luminance of the recolourable areas, compared with 0.45, decides which
            // variant of the lavender map is used.
            bool plated = SkinRecolor.AverageRecolorableLuminance(stock) < 0.45f;
            Texture2D recolored = SkinRecolor.Recolor(stock, "texArbiterLavender", SkinRecolor.LavenderMap(plated));
            // If recolouring returns no texture, the stock texture is kept and tinted lavender
            // through _Color instead.
            if (recolored)
            {
                material.SetTexture("_MainTex", recolored);
                material.SetColor("_Color", new Color(FabricShade, FabricShade, FabricShade, 1f));
            }
            else
            {
                material.SetColor("_Color", SkinRecolor.Lavender * FabricShade);
            }
            material.SetColor("_EmColor", PastelGlow);
            return material;
        }
    }
}

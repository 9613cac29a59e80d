// Stand-in for the Risk of Ruina mod's skin helper: a skin def over a model's renderers.
using RoR2;
using UnityEngine;

namespace RiskOfRuinaMod.Modules
{
    public static class Skins
    {
        /// <summary>A skin named by its token, wearing copies of the given renderer infos, rooted at the model.</summary>
        public static SkinDef CreateSkinDef(string nameToken, Sprite icon, CharacterModel.RendererInfo[] rendererInfos,
            SkinnedMeshRenderer mainRenderer, GameObject root)
        {
            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = nameToken;
            skin.nameToken = nameToken;
            skin.icon = icon;
            skin.rootObject = root;
            skin.rendererInfos = rendererInfos != null
                ? (CharacterModel.RendererInfo[])rendererInfos.Clone()
                : new CharacterModel.RendererInfo[0];
            skin.baseSkins = new SkinDef[0];
            skin.meshReplacements = new SkinDef.MeshReplacement[0];
            skin.gameObjectActivations = new SkinDef.GameObjectActivation[0];
            return skin;
        }
    }
}

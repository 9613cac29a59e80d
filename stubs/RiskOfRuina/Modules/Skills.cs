// Stand-in for the Risk of Ruina mod's skill registry: skill defs, one-variant skill families and the slots
// that hold them, the scepter Shockwave def (made only when the scepter mod is loaded), and the skin helper.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace RiskOfRuinaMod.Modules
{
    public static class Skills
    {
        public static SkillDef scepterShockwaveDef;

        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        internal static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();

        // One stock on the "Weapon" machine; the rest keeps SkillDef's defaults.
        internal static SkillDef CreateSkillDef(string token, string icon, Type state, float recharge, InterruptPriority priority,
            bool mustKeyPress, params string[] keywords)
        {
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = def.skillName = def.skillNameToken = token + "_NAME";
            def.skillDescriptionToken = token + "_DESCRIPTION";
            def.keywordTokens = keywords;
            def.icon = Asset.mainAssetBundle.LoadAsset<Sprite>(icon);
            def.activationState = new SerializableEntityStateType(state);
            def.baseRechargeInterval = recharge;
            def.interruptPriority = priority;
            def.mustKeyPress = mustKeyPress;
            skillDefs.Add(def);
            return def;
        }

        internal static GenericSkill AddSlot(GameObject body, string slotName, SkillDef def)
        {
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = body.name + slotName + "Family";
            family.variants = new[]
            {
                new SkillFamily.Variant { skillDef = def, viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false, null) }
            };
            skillFamilies.Add(family);

            GenericSkill slot = body.AddComponent<GenericSkill>();
            slot.skillName = slotName;
            slot._skillFamily = family;
            return slot;
        }

        internal static void CreateScepterSkills()
        {
            scepterShockwaveDef = CreateSkillDef("COF_ARBITER_BODY_SPECIAL_SCEPTERSHOCKWAVE", "texArbiterSpecialScepterIcon",
                typeof(SkillStates.ScepterShockwaveState), 30f, InterruptPriority.Skill, true, "KEYWORD_FEEBLE");
        }
    }

    public static class Skins
    {
        /// <summary>A skin named by its token, wearing copies of the given renderer infos, rooted at the model.</summary>
        public static SkinDef CreateSkinDef(string nameToken, Sprite icon, CharacterModel.RendererInfo[] rendererInfos,
            SkinnedMeshRenderer mainRenderer, GameObject root)
        {
            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = skin.nameToken = nameToken;
            skin.icon = icon;
            skin.rootObject = root;
            skin.rendererInfos = (CharacterModel.RendererInfo[])rendererInfos.Clone();
            return skin;
        }
    }
}

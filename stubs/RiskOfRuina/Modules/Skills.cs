// Stand-in for the Risk of Ruina mod's skill registry: skill defs, one-variant skill families and the slots
// that hold them, and the scepter Shockwave def (made only when the scepter mod is loaded).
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

        internal static SkillDef CreateSkillDef(string token, string icon, Type state, string machine, int stock,
            float recharge, InterruptPriority priority, bool mustKeyPress, params string[] keywords)
        {
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = token + "_NAME";
            def.skillName = token + "_NAME";
            def.skillNameToken = token + "_NAME";
            def.skillDescriptionToken = token + "_DESCRIPTION";
            def.keywordTokens = keywords;
            def.icon = Asset.mainAssetBundle ? Asset.mainAssetBundle.LoadAsset<Sprite>(icon) : null;
            def.activationState = new SerializableEntityStateType(state);
            def.activationStateMachineName = machine;
            def.baseMaxStock = stock;
            def.baseRechargeInterval = recharge;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            def.stockToConsume = 1;
            def.interruptPriority = priority;
            def.mustKeyPress = mustKeyPress;
            def.fullRestockOnAssign = true;
            def.beginSkillCooldownOnSkillEnd = false;
            def.isCombatSkill = true;
            def.canceledFromSprinting = false;
            def.cancelSprintingOnActivation = true;
            skillDefs.Add(def);
            return def;
        }

        /// <summary>A slot on the body whose family holds the given defs, first one the default.</summary>
        internal static GenericSkill AddSlot(GameObject body, string slotName, params SkillDef[] defs)
        {
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = body.name + slotName + "Family";
            var variants = new SkillFamily.Variant[defs.Length];
            for (int i = 0; i < defs.Length; i++)
            {
                variants[i] = new SkillFamily.Variant
                {
                    skillDef = defs[i],
                    viewableNode = new ViewablesCatalog.Node(defs[i].skillNameToken, false, null)
                };
            }
            family.variants = variants;
            skillFamilies.Add(family);

            GenericSkill slot = body.AddComponent<GenericSkill>();
            slot.skillName = slotName;
            slot._skillFamily = family;
            return slot;
        }

        internal static void CreateScepterSkills()
        {
            if (scepterShockwaveDef)
            {
                return;
            }
            scepterShockwaveDef = CreateSkillDef("COF_ARBITER_BODY_SPECIAL_SCEPTERSHOCKWAVE", "texArbiterSpecialScepterIcon",
                typeof(SkillStates.ScepterShockwaveState), "Weapon", 1, 30f, InterruptPriority.Skill, true, "KEYWORD_FEEBLE");
        }
    }
}

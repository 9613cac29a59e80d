// Stand-in for the Ancient Scepter item: other mods register scepter versions of their skills, and a body
// whose inventory holds the scepter (checked at its start, on registration and on Give) wears the registered
// def in that slot while the slot's base skill is the registered variant. Its plug-in creates the item.
using System.Collections.Generic;
using BepInEx;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace AncientScepter
{
    [BepInPlugin("com.DestroyedClone.AncientScepter", "StandaloneAncientScepter", "1.0.0")]
    public class AncientScepterMain : BaseUnityPlugin
    {
        private void Awake()
        {
            new AncientScepterItem().Init();
            Logger.LogInfo("Ancient Scepter ready.");
        }
    }

    public class AncientScepterItem
    {
        public class ScepterReplacer
        {
            public string bodyName;
            public SkillSlot slotIndex;
            public int variantIndex;
            public SkillDef replDef;
        }

        public static AncientScepterItem instance { get; private set; }

        public ItemDef itemDef;
        public readonly List<ScepterReplacer> scepterReplacers = new List<ScepterReplacer>();

        internal void Init()
        {
            instance = this;
            itemDef = ScriptableObject.CreateInstance<ItemDef>();
            // In this stub the item def gets only its name, while the mod's real item also sets
            // its tier, tokens and pickup model.
            itemDef.name = "ITEM_ANCIENT_SCEPTER";
            CharacterBody.onBodyStartGlobal += Refresh;
        }

        public bool RegisterScepterSkill(SkillDef replacingSkill, string targetBodyName, SkillSlot targetSlot, int targetVariant)
        {
            if (!replacingSkill)
            {
                return false;
            }
            scepterReplacers.Add(new ScepterReplacer
            {
                bodyName = targetBodyName,
                slotIndex = targetSlot,
                variantIndex = targetVariant,
                replDef = replacingSkill
            });
            EngineLoop.Report("info", "Ancient Scepter: " + targetBodyName + " " + targetSlot + " variant " + targetVariant
                + " upgrades to " + replacingSkill.skillNameToken);
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                Refresh(body);
            }
            return true;
        }

        /// <summary>Stand-in only: hands the scepter to a body, adding an inventory when it has none.</summary>
        public static void Give(CharacterBody body)
        {
            (body.inventory ? body.inventory : body.gameObject.AddComponent<Inventory>()).GiveItem(instance.itemDef);
            instance.Refresh(body);
        }

        private void Refresh(CharacterBody body)
        {
            if (!body || !body.skillLocator)
            {
                return;
            }
            bool held = body.inventory && body.inventory.GetItemCount(itemDef) > 0;
            foreach (ScepterReplacer replacer in scepterReplacers)
            {
                GenericSkill slot = body.skillLocator.GetSkill(replacer.slotIndex);
                SkillFamily family = slot ? slot.skillFamily : null;
                if (replacer.bodyName != body.name.Replace("(Clone)", "") || !family || replacer.variantIndex >= family.variants.Length)
                {
                    continue;
                }
                SkillDef before = slot.skillDef;
                if (held && slot.baseSkill == family.variants[replacer.variantIndex].skillDef)
                {
                    slot.SetSkillOverride(this, replacer.replDef, SkillOverridePriority.Upgrade);
                }
                else
                {
                    slot.UnsetSkillOverride(this, replacer.replDef, SkillOverridePriority.Upgrade);
                }
                if (slot.skillDef != before)
                {
                    EngineLoop.Report("skill", body.name + " " + replacer.slotIndex + " is now "
                        + (slot.skillDef ? slot.skillDef.skillNameToken : "nothing"));
                }
            }
        }
    }
}

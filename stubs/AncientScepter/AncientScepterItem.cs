// Stand-in for the Ancient Scepter item: other mods register scepter versions of their skills, and a body
// whose inventory holds the scepter wears the registered def in that slot while the slot's base skill is
// the registered variant.
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace AncientScepter
{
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

        private readonly HashSet<Inventory> watched = new HashSet<Inventory>();

        internal void Init()
        {
            instance = this;
            itemDef = ScriptableObject.CreateInstance<ItemDef>();
            itemDef.name = "ITEM_ANCIENT_SCEPTER";
            itemDef.nameToken = "ITEM_ANCIENT_SCEPTER_NAME";
            itemDef.pickupToken = "ITEM_ANCIENT_SCEPTER_PICKUP";
            itemDef.descriptionToken = "ITEM_ANCIENT_SCEPTER_DESCRIPTION";
            itemDef.tier = ItemTier.Tier3;
            LanguageAPI.Add("ITEM_ANCIENT_SCEPTER_NAME", "Ancient Scepter");
            LanguageAPI.Add("ITEM_ANCIENT_SCEPTER_PICKUP", "Upgrades one of your skills.");
            LanguageAPI.Add("ITEM_ANCIENT_SCEPTER_DESCRIPTION", "Upgrades one of your skills.");

            CharacterBody.onBodyStartGlobal += OnBodyStart;
            ContentManager.collectContentPackProviders += add => add(new ScepterContent(itemDef));
        }

        public bool RegisterScepterSkill(SkillDef replacingSkill, string targetBodyName, SkillSlot targetSlot, int targetVariant)
        {
            if (!replacingSkill || string.IsNullOrEmpty(targetBodyName) || targetSlot == SkillSlot.None || targetVariant < 0)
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
                + " upgrades to " + (replacingSkill.skillNameToken ?? replacingSkill.name));
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                Refresh(body);
            }
            return true;
        }

        /// <summary>Stand-in only: hands the scepter to a body, adding an inventory when it has none.</summary>
        public static void Give(CharacterBody body, int count = 1)
        {
            if (instance == null || !body)
            {
                return;
            }
            Inventory inventory = body.inventory ? body.inventory : body.gameObject.AddComponent<Inventory>();
            instance.Watch(body, inventory);
            inventory.GiveItem(instance.itemDef, count);
        }

        private static string BodyName(CharacterBody body) => body.name.Replace("(Clone)", "");

        private void OnBodyStart(CharacterBody body)
        {
            if (body && body.inventory)
            {
                Watch(body, body.inventory);
            }
            Refresh(body);
        }

        private void Watch(CharacterBody body, Inventory inventory)
        {
            if (watched.Add(inventory))
            {
                inventory.onInventoryChanged += () => Refresh(body);
            }
        }

        private void Refresh(CharacterBody body)
        {
            if (!body || !body.skillLocator)
            {
                return;
            }
            string name = BodyName(body);
            int count = body.inventory ? body.inventory.GetItemCount(itemDef) : 0;
            foreach (ScepterReplacer replacer in scepterReplacers)
            {
                if (replacer.bodyName != name)
                {
                    continue;
                }
                GenericSkill slot = body.skillLocator.GetSkill(replacer.slotIndex);
                SkillFamily family = slot ? slot.skillFamily : null;
                if (!family || family.variants == null || replacer.variantIndex >= family.variants.Length)
                {
                    continue;
                }
                SkillDef before = slot.skillDef;
                if (count > 0 && slot.baseSkill == family.variants[replacer.variantIndex].skillDef)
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

        // Hands the scepter item to the game's catalogs.
        private class ScepterContent : IContentPackProvider
        {
            private readonly ContentPack contentPack = new ContentPack();
            private readonly ItemDef item;

            public ScepterContent(ItemDef item)
            {
                this.item = item;
            }

            public string identifier => AncientScepterMain.MODUID;

            public System.Collections.IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
            {
                contentPack.identifier = identifier;
                contentPack.itemDefs.Add(new[] { item });
                args.ReportProgress(1f);
                yield break;
            }

            public System.Collections.IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
            {
                ContentPack.Copy(contentPack, args.output);
                args.ReportProgress(1f);
                yield break;
            }

            public System.Collections.IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
            {
                args.ReportProgress(1f);
                yield break;
            }
        }
    }
}

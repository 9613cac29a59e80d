// Stand-in for the game's item inventory: item definitions and per-item counts; a change recalculates the
// stats of a body on the same object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex
    {
        None = -1
    }

    public enum ItemTier
    {
        Tier1,
        Tier2,
        Tier3,
        Lunar,
        Boss,
        NoTier
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken;
        public string pickupToken;
        public string descriptionToken;
        public string loreToken;
        public ItemTier tier = ItemTier.NoTier;
        public Sprite pickupIconSprite;

        internal static ItemDef Create(string name)
        {
            ItemDef def = CreateInstance<ItemDef>();
            def.name = name;
            return def;
        }
    }

    public class Inventory : MonoBehaviour
    {
        public static event Action<Inventory> onInventoryChangedGlobal;
        public event Action onInventoryChanged;

        [NonSerialized]
        private readonly Dictionary<ItemDef, int> counts = new Dictionary<ItemDef, int>();
        [NonSerialized]
        public readonly List<ItemDef> itemAcquisitionOrder = new List<ItemDef>();

        public int GetItemCount(ItemDef itemDef) => itemDef != null && counts.TryGetValue(itemDef, out int n) ? n : 0;

        public int GetItemCount(ItemIndex itemIndex)
        {
            if (itemIndex == ItemIndex.None) return 0;
            foreach (var pair in counts) if (pair.Key.itemIndex == itemIndex) return pair.Value;
            return 0;
        }

        /// <summary>Stand-in lookup by item name.</summary>
        public int GetItemCount(string itemName)
        {
            foreach (var pair in counts) if (pair.Key && pair.Key.name == itemName) return pair.Value;
            return 0;
        }

        public void GiveItem(ItemDef itemDef, int count = 1)
        {
            if (!itemDef || count <= 0) return;
            SetCount(itemDef, GetItemCount(itemDef) + count);
        }

        public void RemoveItem(ItemDef itemDef, int count = 1)
        {
            if (!itemDef || count <= 0) return;
            SetCount(itemDef, Math.Max(0, GetItemCount(itemDef) - count));
        }

        private void SetCount(ItemDef itemDef, int count)
        {
            if (count == 0)
            {
                counts.Remove(itemDef);
                itemAcquisitionOrder.Remove(itemDef);
            }
            else
            {
                if (!counts.ContainsKey(itemDef)) itemAcquisitionOrder.Add(itemDef);
                counts[itemDef] = count;
            }
            EngineLoop.Report("info", name + " holds " + count + " " + itemDef.name);
            CharacterBody body = GetComponent<CharacterBody>();
            if (body) body.RecalculateStats();
            onInventoryChanged?.Invoke();
            onInventoryChangedGlobal?.Invoke(this);
        }
    }
}

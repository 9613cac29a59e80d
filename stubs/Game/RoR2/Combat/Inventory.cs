// Stand-in for the game's item inventory: item definitions and per-item counts; a change recalculates the
// stats of a body on the same object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class ItemDef : ScriptableObject
    {
        public string nameToken;
        public string pickupToken;
        public string descriptionToken;

        internal static ItemDef Create(string name)
        {
            ItemDef def = CreateInstance<ItemDef>();
            def.name = name;
            return def;
        }
    }

    public class Inventory : MonoBehaviour
    {
        [NonSerialized]
        private readonly Dictionary<ItemDef, int> counts = new Dictionary<ItemDef, int>();

        public int GetItemCount(ItemDef itemDef) => itemDef != null && counts.TryGetValue(itemDef, out int n) ? n : 0;

        public void GiveItem(ItemDef itemDef, int count = 1)
        {
            if (!itemDef || count <= 0) return;
            counts[itemDef] = GetItemCount(itemDef) + count;
            EngineLoop.Report("info", name + " holds " + counts[itemDef] + " " + itemDef.name);
            CharacterBody body = GetComponent<CharacterBody>();
            if (body) body.RecalculateStats();
        }
    }
}

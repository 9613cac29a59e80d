// Stand-in for the Risk of Ruina mod's buffs: Lock and its resistance, Fairy, Feeble and the pillar's speed,
// with their stat effects hooked into stat recalculation, and the Fairy DoT, registered through R2API's DotAPI.
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;

namespace RiskOfRuinaMod.Modules
{
    public static class Buffs
    {
        public static BuffDef lockDebuff;
        public static BuffDef lockResistBuff;
        public static BuffDef fairyBuff;
        public static BuffDef feebleDebuff;
        public static BuffDef pillarSpeedBuff;

        internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();

        internal static void Initialize()
        {
            lockDebuff = Create("ArbiterLock", new Color(0.75f, 0.75f, 0.8f), false, true);
            lockResistBuff = Create("ArbiterLockResist", new Color(0.5f, 0.5f, 0.55f), true, false);
            fairyBuff = Create("ArbiterFairy", new Color(1f, 0.9f, 0.5f), true, true);
            fairyBuff.isDOT = true;
            feebleDebuff = Create("ArbiterFeeble", new Color(0.5f, 0.4f, 0.6f), false, true);
            pillarSpeedBuff = Create("ArbiterPillarSpeed", new Color(0.3f, 0.8f, 0.9f), false, false);

            On.RoR2.CharacterBody.RecalculateStats += RecalculateStats;
        }

        private static BuffDef Create(string buffName, Color color, bool canStack, bool isDebuff)
        {
            BuffDef def = ScriptableObject.CreateInstance<BuffDef>();
            def.name = buffName;
            def.buffColor = color;
            def.canStack = canStack;
            def.isDebuff = isDebuff;
            buffDefs.Add(def);
            return def;
        }

        // Feeble: -30% damage; pillar: +30% move and attack speed; Locked: rooted.
        private static void RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig(self);
            if (self.HasBuff(feebleDebuff))
            {
                self.damage *= 0.7f;
            }
            if (self.HasBuff(pillarSpeedBuff))
            {
                self.moveSpeed *= 1.3f;
                self.attackSpeed *= 1.3f;
            }
            if (self.HasBuff(lockDebuff))
            {
                self.moveSpeed = 0f;
            }
        }
    }

    public static class DoTCore
    {
        public static DotController.DotIndex FairyIndex = DotController.DotIndex.None;

        internal static void Initialize()
        {
            // Each Fairy stack deals 20% of the attacker's damage every second.
            FairyIndex = DotAPI.RegisterDotDef(1f, 0.2f, DamageColorIndex.Item, Buffs.fairyBuff);
        }
    }
}

// Stand-in for the Risk of Ruina mod's buffs: Lock and its resistance, Fairy, Feeble and the pillar's speed,
// with their stat effects hooked into stat recalculation.
using System.Collections.Generic;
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

        // Feeble: -30% damage; pillar: +30% move and attack speed; Locked: rooted.
        internal const float FeebleDamageMultiplier = 0.7f;
        internal const float PillarSpeedMultiplier = 1.3f;

        internal static void Initialize()
        {
            if (lockDebuff)
            {
                return;
            }
            lockDebuff = Create("ArbiterLock", new Color(0.75f, 0.75f, 0.8f), false, true, "texLockBuff");
            lockResistBuff = Create("ArbiterLockResist", new Color(0.5f, 0.5f, 0.55f), true, false, "texLockBuff");
            fairyBuff = Create("ArbiterFairy", new Color(1f, 0.9f, 0.5f), true, true, "texFairyBuff");
            fairyBuff.isDOT = true;
            feebleDebuff = Create("ArbiterFeeble", new Color(0.5f, 0.4f, 0.6f), false, true, "texFeebleBuff");
            pillarSpeedBuff = Create("ArbiterPillarSpeed", new Color(0.3f, 0.8f, 0.9f), false, false, "texPillarBuff");

            On.RoR2.CharacterBody.RecalculateStats += RecalculateStats;
        }

        private static BuffDef Create(string buffName, Color color, bool canStack, bool isDebuff, string icon)
        {
            BuffDef def = ScriptableObject.CreateInstance<BuffDef>();
            def.name = buffName;
            def.buffColor = color;
            def.canStack = canStack;
            def.isDebuff = isDebuff;
            def.iconSprite = Asset.mainAssetBundle ? Asset.mainAssetBundle.LoadAsset<Sprite>(icon) : null;
            buffDefs.Add(def);
            return def;
        }

        private static void RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig(self);
            if (!self)
            {
                return;
            }
            if (self.HasBuff(feebleDebuff))
            {
                self.damage *= FeebleDamageMultiplier;
            }
            if (self.HasBuff(pillarSpeedBuff))
            {
                self.moveSpeed *= PillarSpeedMultiplier;
                self.attackSpeed *= PillarSpeedMultiplier;
            }
            if (self.HasBuff(lockDebuff))
            {
                self.moveSpeed = 0f;
            }
        }
    }
}

// Stand-in for the game's buff definitions and the vanilla buff and item lists (RoR2Content, DLC1Content),
// each created once with its name.
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex
    {
        None = -1
    }

    /// <summary>
    /// Nothing in this stub assigns buffIndex, so every buff keeps BuffIndex.None; in the game, the
    /// buff catalog sets it when it loads.
    /// </summary>
    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor = Color.white;
        public Sprite iconSprite;
        public bool canStack;
        public bool isDebuff;
        public bool isDOT;

        internal static BuffDef Create(string name, bool canStack, bool isDebuff)
        {
            BuffDef def = CreateInstance<BuffDef>();
            def.name = name;
            def.canStack = canStack;
            def.isDebuff = isDebuff;
            return def;
        }
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            // Stackable, so a timed stack and a held stack count apart (the dash relies on that).
            public static readonly BuffDef HiddenInvincibility = BuffDef.Create("bdHiddenInvincibility", true, false);
            public static readonly BuffDef ArmorBoost = BuffDef.Create("bdArmorBoost", false, false);
            public static readonly BuffDef ElephantArmorBoost = BuffDef.Create("bdElephantArmorBoost", false, false);
            public static readonly BuffDef WarCryBuff = BuffDef.Create("bdWarCryBuff", false, false);
            public static readonly BuffDef Energized = BuffDef.Create("bdEnergized", false, false);
            public static readonly BuffDef FullCrit = BuffDef.Create("bdFullCrit", false, false);
            public static readonly BuffDef CloakSpeed = BuffDef.Create("bdCloakSpeed", false, false);
            public static readonly BuffDef PowerBuff = BuffDef.Create("bdPowerBuff", false, false);
            public static readonly BuffDef LifeSteal = BuffDef.Create("bdLifeSteal", false, false);
            public static readonly BuffDef NoCooldowns = BuffDef.Create("bdNoCooldowns", false, false);
            public static readonly BuffDef Cripple = BuffDef.Create("bdCripple", false, true);
            public static readonly BuffDef Slow80 = BuffDef.Create("bdSlow80", false, true);
            public static readonly BuffDef Weak = BuffDef.Create("bdWeak", false, true);
            public static readonly BuffDef Pulverized = BuffDef.Create("bdPulverized", false, true);
            public static readonly BuffDef Entangle = BuffDef.Create("bdEntangle", false, true);
            public static readonly BuffDef DeathMark = BuffDef.Create("bdDeathMark", false, true);
            public static readonly BuffDef OnFire = BuffDef.Create("bdOnFire", true, true);
            public static readonly BuffDef Bleeding = BuffDef.Create("bdBleeding", true, true);
            public static readonly BuffDef Poisoned = BuffDef.Create("bdPoisoned", true, true);
            public static readonly BuffDef Blight = BuffDef.Create("bdBlight", true, true);

            // Stand-in listing of every buff above.
            public static BuffDef[] All => new[]
            {
                HiddenInvincibility, ArmorBoost, ElephantArmorBoost, WarCryBuff, Energized, FullCrit, CloakSpeed,
                PowerBuff, LifeSteal, NoCooldowns, Cripple, Slow80, Weak, Pulverized, Entangle, DeathMark, OnFire,
                Bleeding, Poisoned, Blight
            };
        }
    }

    public static class DLC1Content
    {
        public static class Buffs
        {
            public static readonly BuffDef Blinded = BuffDef.Create("bdBlinded", false, true);
            public static readonly BuffDef Fracture = BuffDef.Create("bdFracture", true, true);
            public static readonly BuffDef StrongerBurn = BuffDef.Create("bdStrongerBurn", true, true);

            public static BuffDef[] All => new[] { Blinded, Fracture, StrongerBurn };
        }

        public static class Items
        {
            public static readonly ItemDef StrengthenBurn = ItemDef.Create("StrengthenBurn");
        }
    }
}

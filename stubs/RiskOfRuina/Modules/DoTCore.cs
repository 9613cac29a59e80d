// Stand-in for the Risk of Ruina mod's DoT registry: the Fairy DoT, registered through R2API's DotAPI.
using R2API;
using RoR2;

namespace RiskOfRuinaMod.Modules
{
    public static class DoTCore
    {
        public static DotController.DotIndex FairyIndex = DotController.DotIndex.None;

        // Each Fairy stack deals 20% of the attacker's damage every second.
        internal const float FairyInterval = 1f;
        internal const float FairyDamageCoefficient = 0.2f;
        internal const float FairyDuration = 8f;

        internal static void Initialize()
        {
            if (FairyIndex == DotController.DotIndex.None)
            {
                FairyIndex = DotAPI.RegisterDotDef(FairyInterval, FairyDamageCoefficient, DamageColorIndex.Item, Buffs.fairyBuff);
            }
        }
    }
}

// Stand-in for the game's damage types: DamageInfo, DamageReport, damage flags and colours, and the
// global death event.
using System;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        Stun1s = 32,
        DoT = 64
    }

    [Flags]
    public enum DamageTypeExtended : uint
    {
        Generic = 0
    }

    [Flags]
    public enum DamageSource : uint
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8,
        DOT = 32
    }

    [Serializable]
    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageTypeExtended = damageTypeExtended;
            this.damageSource = damageSource;
        }

        public bool HasFlag(DamageType flag) => (damageType & flag) != 0;
    }

    public enum DamageColorIndex : byte
    {
        Default,
        Bleed,
        Item = 3,
        Poison = 5,
        Void = 8
    }

    public enum AttackerFiltering
    {
        Default,
        NeverHitSelf = 2
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public float procCoefficient = 1f;
        public Vector3 position;
        public Vector3 force;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly CharacterBody victimBody;
        public readonly CharacterBody attackerBody;

        /// <summary>
        /// This stub keeps only the damage info and the two bodies, while the game's DamageReport
        /// also records the victim's HealthComponent, both masters and the damage dealt.
        /// </summary>
        public DamageReport(DamageInfo damageInfo, HealthComponent victim)
        {
            this.damageInfo = damageInfo;
            victimBody = victim.body;
            attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
        }
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathGlobal;

        internal static void RaiseDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
    }
}

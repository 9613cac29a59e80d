// Stand-in for the game's damage types: DamageInfo, DamageReport, damage flags, colours, proc masks and
// the global death and damage events.
using System;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        NonLethal = 1,
        BypassArmor = 2,
        ResetCooldownsOnKill = 4,
        SlowOnHit = 8,
        Stun1s = 32,
        DoT = 64,
        BypassOneShotProtection = 128,
        BypassBlock = 256,
        AOE = 512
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
        Equipment = 16,
        DOT = 32,
        Hazard = 64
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

        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.NoneSpecified);

        public static implicit operator DamageTypeCombo(DamageType type) => new DamageTypeCombo(type, DamageTypeExtended.Generic, DamageSource.NoneSpecified);

        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b)
        {
            a.damageType |= b;
            return a;
        }

        public bool HasFlag(DamageType flag) => (damageType & flag) != 0;

        public override string ToString() => damageType + "/" + damageSource;
    }

    public enum DamageColorIndex : byte
    {
        Default,
        Bleed,
        Heal,
        Item,
        Fragile,
        Poison,
        WeakPoint,
        DeathMark,
        Void,
        Count
    }

    public enum AttackerFiltering
    {
        Default,
        AlwaysHit,
        NeverHitSelf,
        AlwaysHitSelf
    }

    public enum ProcType
    {
        Behemoth,
        Missile,
        ChainLightning
    }

    [Serializable]
    public struct ProcChainMask
    {
        public uint mask;

        public void AddProc(ProcType proc) => mask |= 1u << (int)proc;
        public bool HasProc(ProcType proc) => (mask & (1u << (int)proc)) != 0;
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
        public ProcChainMask procChainMask;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
        public bool canRejectForce = true;
        /// <summary>Set by HealthComponent when the damage was blocked.</summary>
        public bool rejected;
    }

    public class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly HealthComponent victim;
        public readonly CharacterBody victimBody;
        public readonly TeamIndex victimTeamIndex;
        public readonly GameObject attacker;
        public readonly CharacterBody attackerBody;
        public readonly TeamIndex attackerTeamIndex;
        public readonly float damageDealt;
        public readonly float combinedHealthBeforeDamage;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            victimBody = victim ? victim.body : null;
            victimTeamIndex = victim ? TeamComponent.GetObjectTeam(victim.gameObject) : TeamIndex.None;
            attacker = damageInfo != null ? damageInfo.attacker : null;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            attackerTeamIndex = attacker ? TeamComponent.GetObjectTeam(attacker) : TeamIndex.None;
        }

        public bool isCrit => damageInfo != null && damageInfo.crit;
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathGlobal;
        public static event Action<DamageReport> onServerDamageDealt;

        internal static void RaiseDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
        internal static void RaiseDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
    }
}

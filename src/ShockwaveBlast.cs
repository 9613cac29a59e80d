/*
 * Carries out one shockwave cast. ShockwaveCombo chooses the tier on the casting body. Fire clamps
 * that tier, fires the scepter blessing if there is one, and deals the damage itself with a
 * BlastAttack. It then spawns the tier's zone projectile. GetZonePrefab, GetSound and Shake give
 * the matching prefab, sound and camera shake.
 */
using RiskOfRuinaMod.Modules;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ArbiterRework
{
    // The shockwave blast per tier: tiers 0-2 hit a 40 m radius for 5/10/15x damage;
    // with the scepter the top tier becomes a 60 m, 50x blast and every scepter cast
    // also fires the blessing.
    internal static class ShockwaveBlast
    {
        internal const int MaxTier = 2;

        static readonly float[] damageCoefficients =
        {
            Values.shockwaveMinDamageCoefficient, Values.shockwaveMidDamageCoefficient, Values.shockwaveMaxDamageCoefficient
        };

        internal static GameObject GetZonePrefab(int tier, bool scepter)
        {
            // Only the scepter's top tier has its own prefab; without the scepter, tiers of 2 and
            // above get the large prefab.
            if (scepter && tier >= MaxTier) return Projectiles.shockwaveScepterPrefab;

            switch (tier)
            {
                case 0: return Projectiles.shockwaveSmallPrefab;
                case 1: return Projectiles.shockwaveMediumPrefab;
                default: return Projectiles.shockwaveLargePrefab;
            }
        }

        internal static string GetSound(int tier, bool scepter)
        {
            // The boom sound is reserved for the scepter's top tier; every other cast plays the
            // regular shockwave sound.
            if (!scepter || tier < MaxTier) return ReworkSounds.Shockwave;
            return ReworkSounds.BigShockwaveBoom;
        }

        internal static void Shake(GameObject owner, bool big)
        {
            if (!owner) return;

            // The emitter is attached to the owner and destroyed 0.1 s after its shake ends, so
            // each cast adds its own short-lived emitter.
            ShakeEmitter shake = owner.AddComponent<ShakeEmitter>();
            shake.amplitudeTimeDecay = true;
            shake.duration = big ? 1.4f : 0.9f;
            shake.radius = big ? 180f : 90f;
            shake.scaleShakeRadiusWithLocalScale = false;
            shake.wave = new Wave { amplitude = big ? 0.35f : 0.15f, frequency = 14f, cycleOffset = 0f };
            Object.Destroy(shake, shake.duration + 0.1f);
        }

        internal static void Fire(GameObject attacker, Vector3 position, int tier, bool scepter, float damageStat, bool crit, float damageMultiplier = 1f)
        {
            if (!attacker) return;

            // Clamping keeps damageCoefficients indexing in range: tier 5 becomes 2 and tier −1
            // becomes 0.
            tier = Mathf.Clamp(tier, 0, MaxTier);
            bool big = scepter && tier >= MaxTier;
            // The blessing radius matches the blast radius: 60 m for the big cast, 40 m otherwise.
            if (scepter) ScepterBlessing.Fire(attacker, position, big ? Values.shockwaveScepterRadius : Values.shockwaveMaxRadius);

            // Worked: tier 1 with damageStat 12 and multiplier 1 gives 10 × 1 × 12 = 120 to
            // everything in 40 m with no falloff; the big cast gives 50 × 12 = 600 at half the
            // proc coefficient.
            new BlastAttack
            {
                attacker = attacker,
                inflictor = attacker,
                teamIndex = TeamComponent.GetObjectTeam(attacker),
                position = position,
                procCoefficient = big ? Values.shockwaveScepterProcCoefficient : Values.shockwaveProcCoefficient,
                radius = big ? Values.shockwaveScepterRadius : Values.shockwaveMaxRadius,
                baseForce = big ? 8000f : 2000f,
                bonusForce = Vector3.zero,
                baseDamage = (big ? Values.shockwaveScepterDamageCoefficient : damageCoefficients[tier]) * damageMultiplier * damageStat,
                falloffModel = BlastAttack.FalloffModel.None,
                damageColorIndex = DamageColorIndex.Default,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                crit = crit,
                damageType = new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Special)
            }.Fire();

            GameObject zone = GetZonePrefab(tier, scepter);
            if (zone)
            {
                // The zone gets the raw damage stat and zero force; the blast damage has already
                // been dealt above.
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = zone,
                    position = position,
                    rotation = Quaternion.identity,
                    owner = attacker,
                    damage = damageStat,
                    force = 0f,
                    crit = crit
                });
            }
        }
    }

    // A cast within 4 s of the previous one goes up a tier, up to the given maximum;
    // otherwise the combo starts over at tier 0.
    public class ShockwaveCombo : MonoBehaviour
    {
        /// <summary>
        /// Starting at negative infinity makes the first cast always land on tier 0.
        /// </summary>
        float lastCastTime = float.NegativeInfinity;
        int lastTier = -1;

        // The tier for this cast, read-then-written on the body that casts.
        public int NextTier(int maxTier)
        {
            float now = Time.time;
            // Worked with max 2: casts at 0 s, 3 s, 6 s and 12 s give tiers 0, 1, 2, then 0, since
            // 12 − 6 is more than 4 s; a quick fourth cast after the 6 s cast would stay at 2.
            int tier = now - lastCastTime <= Values.shockwaveComboWindow ? Mathf.Min(lastTier + 1, maxTier) : 0;
            lastCastTime = now;
            lastTier = tier;
            return tier;
        }
    }
}

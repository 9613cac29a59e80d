/*
 * The server half of the Fairy Assault dash. HandleHitServer stuns each enemy the dash touches at
 * once, with the hit effect and the impact sound, then sends an orb that arrives after the delay and
 * lands the delayed blow: the dash's damage times delayedDamageCoefficient with a fresh crit roll, the
 * delayed effect and the Fairy stacks. A target that died before the orb arrives takes nothing.
 */
using RoR2;
using RoR2.Audio;
using RoR2.Orbs;
using UnityEngine;

namespace ArbiterRework
{
    public partial class FairyAssaultDash
    {
        private void HandleHitServer(HurtBox hurtBox, HealthComponent healthComponent, float delay)
        {
            // Held stunned until the delayed blow lands.
            SetStateOnHurt stun = healthComponent.GetComponent<SetStateOnHurt>();
            if (stun)
            {
                stun.SetStun(delay);
            }

            if (FairyAssaultValues.hitEffectPrefab)
            {
                EffectManager.SpawnEffect(FairyAssaultValues.hitEffectPrefab,
                    new EffectData { origin = hurtBox.transform.position, rotation = Quaternion.identity }, true);
            }

            // Mercenary's impact sound when it was copied, else the fallback network sound.
            NetworkSoundEventDef sound = FairyAssaultValues.impactSound ? FairyAssaultValues.impactSound : ReworkContent.mercImpactSound;
            if (sound)
            {
                EntitySoundManager.EmitSoundServer(sound.index, healthComponent.gameObject);
            }

            OrbManager.instance.AddOrb(new FairyAssaultOrb
            {
                origin = characterBody.corePosition,
                target = hurtBox,
                duration = delay,
                attacker = gameObject,
                damage = FairyAssaultValues.delayedDamageCoefficient * damageStat,
                crit = RollCrit()
            });
        }
    }

    // Carries the delayed blow from the dash to its target; OnArrival deals it.
    internal class FairyAssaultOrb : Orb
    {
        internal GameObject attacker;
        internal float damage;
        internal bool crit;

        public override void Begin()
        {
            if (FairyAssaultValues.orbEffect)
            {
                EffectManager.SpawnEffect(FairyAssaultValues.orbEffect,
                    new EffectData { origin = origin, genericFloat = duration }, true);
            }
        }

        public override void OnArrival()
        {
            HealthComponent health = target ? target.healthComponent : null;
            if (!health || !health.alive)
            {
                return;
            }

            health.TakeDamage(new DamageInfo
            {
                attacker = attacker,
                inflictor = attacker,
                damage = damage,
                crit = crit,
                procCoefficient = FairyAssaultValues.delayedProcCoefficient,
                position = target.transform.position,
                force = Vector3.zero,
                damageColorIndex = DamageColorIndex.Default,
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Utility)
            });

            if (FairyAssaultValues.delayedEffectPrefab)
            {
                EffectManager.SpawnEffect(FairyAssaultValues.delayedEffectPrefab,
                    new EffectData { origin = target.transform.position, rotation = Quaternion.identity }, true);
            }

            // The blow itself may have killed it; the stacks go only to the living.
            if (health.alive && health.body && attacker)
            {
                ScepterBlessing.GiveFairy(health.body, attacker);
            }
        }
    }
}

/*
 * Runs a single shockwave cast whose tier is picked by the authority, then sent to other instances
 * through serialization. Every instance plays the sound, shake and effect at the same point in the
 * cast, and only the authority fires the damaging wave through ShockwaveBlast. The scepter
 * subclass only flips IsScepter.
 */
using EntityStates;
using RiskOfRuinaMod.Modules;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace ArbiterRework
{
    // Casts a shockwave whose tier comes from the body's ShockwaveCombo.
    public class ShockwaveCast : BaseSkillState
    {
        public int tier;          // authority's pick at cast time, replicated below so
                                  // the sound, shake and wave all match
        private float duration;
        private bool hasFired;

        // Overridden by the scepter variant.
        protected virtual bool IsScepter => false;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                var combo = GetComponent<ShockwaveCombo>();
                // Without a ShockwaveCombo on the body the tier is 0.
                tier = combo ? combo.NextTier(ShockwaveBlast.MaxTier) : 0;
            }

            // For example, attack speed 2 gives 0.25 s, with the wave going out at 0.05 s.
            duration = Values.shockwaveCastDuration / attackSpeedStat;

            characterBody.SetAimTimer(duration + 0.5f);
            characterBody.outOfCombatStopwatch = 0f;

            PlayAnimation("Gesture, Override", "CastShockwave", "Shockwave.playbackRate", duration * Values.shockwaveFireFraction);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Runs on every instance, so hasFired is what keeps the sound and effect to one play
            // per cast.
            if (!hasFired && fixedAge >= duration * Values.shockwaveFireFraction)
            {
                Fire();
            }

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Fire()
        {
            hasFired = true;

            Util.PlaySound(ShockwaveBlast.GetSound(tier, IsScepter), gameObject);
            // The stronger shake needs both the scepter and tier 2 or above.
            ShockwaveBlast.Shake(gameObject, IsScepter && tier >= ShockwaveBlast.MaxTier);

            // The disease impact effect reads as a crack in the ground.
            GameObject slam = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/CrocoDiseaseImpactEffect");
            if (slam)
            {
                EffectManager.SimpleMuzzleFlash(slam, gameObject, "HandR", false);
            }

            if (isAuthority)
            {
                AddRecoil(-1f, -2f, -0.5f, 0.5f);
                // Crit is rolled here and handed to the wave.
                ShockwaveBlast.Fire(gameObject, transform.position, tier, IsScepter, damageStat, RollCrit(), 1f);
            }
        }

        public override void OnExit()
        {
            if (!outer.destroying)
            {
                PlayAnimation("Gesture, Override", "CastShockwaveEnd", "Shockwave.playbackRate", 0.8f);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        // The tier rides along so clients see the same thing the authority fires.
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Must be written in the same order it is read in OnDeserialize.
            writer.Write(tier);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            tier = reader.ReadInt32();
        }
    }

    // The scepter's version of the cast.
    public class ScepterShockwaveCast : ShockwaveCast
    {
        protected override bool IsScepter => true;
    }
}

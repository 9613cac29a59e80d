/*
 * Replaces FairyCombo so that its third swing also fires a small blast and spawns a ring visual
 * around the body. FireAttack runs the base swing and then, on the finisher only, does the extra
 * work: the visual on every instance and the damage on the authority. SetNextState keeps the chain
 * in this class by swapping any plain FairyCombo the base picks next.
 */
using EntityStates;
using KinematicCharacterController;
using RiskOfRuinaMod.Modules;
using RiskOfRuinaMod.SkillStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ArbiterRework
{
    // The Arbiter's combo: the same swings as FairyCombo, but the third swing
    // also sets off a small blast around the body.
    public class FairyComboRework : FairyCombo
    {
        /// <summary>
        /// Per-instance flags, so one finisher state fires at most one ring and one blast even if
        /// FireAttack runs again.
        /// </summary>
        private bool shockwaveVisualDone;
        private bool shockwaveFired;

        /// <summary>
        /// swingIndex counts from 0, so 2 is the third swing.
        /// </summary>
        private bool IsFinisher => swingIndex >= 2;

        public override void FireAttack()
        {
            base.FireAttack();

            if (!IsFinisher)
            {
                return;
            }

            if (!shockwaveVisualDone)
            {
                shockwaveVisualDone = true;
                SwipeRingVisual.Spawn(characterBody, Values.fairyShockwaveRadius);
            }

            if (isAuthority && !shockwaveFired)
            {
                shockwaveFired = true;
                // 1.5 times damage in a 2.5 radius with no falloff, so every target in range takes
                // the full amount; NeverHitSelf keeps the Arbiter out of it.
                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    position = characterBody.corePosition,
                    radius = Values.fairyShockwaveRadius,
                    baseDamage = Values.fairyShockwaveDamageCoefficient * damageStat,
                    procCoefficient = Values.fairyShockwaveProcCoefficient,
                    baseForce = Values.fairyShockwaveForce,
                    bonusForce = Vector3.zero,
                    falloffModel = BlastAttack.FalloffModel.None,
                    damageColorIndex = DamageColorIndex.Default,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    crit = RollCrit(),
                    damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary)
                }.Fire();
            }
        }

        public override void SetNextState()
        {
            base.SetNextState();

            // A plain follow-up combo state is swapped for this class, keeping its swing index.
            if (outer.nextState is FairyCombo next && !(next is FairyComboRework))
            {
                outer.SetNextState(new FairyComboRework { swingIndex = next.swingIndex });
            }
        }
    }
}

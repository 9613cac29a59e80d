// Stand-in for the Risk of Ruina mod's base melee state: one swing that hits once part-way through (every
// enemy in a sphere in front of her), then picks what comes next.
using EntityStates;
using RoR2;
using UnityEngine;

namespace RiskOfRuinaMod.SkillStates.BaseStates
{
    public class BaseMeleeAttack : BaseSkillState
    {
        protected float baseDuration = 0.5f;
        protected float attackStartFraction = 0.4f;
        protected float damageCoefficient = 1f;
        protected float hitRadius = 2.5f;
        /// <summary>How far in front of her core the hit sphere's centre sits.</summary>
        protected float hitReach = 1.5f;
        protected float pushForce = 300f;
        protected string swingMuzzle = "SwingRight";
        protected string animationName = "Swipe1";
        protected string swingSound = "";
        protected DamageSource damageSource = DamageSource.Primary;

        protected float duration;
        protected bool hasFired;
        /// <summary>Set when the primary button is pressed again, or still held when the swing ends.</summary>
        protected bool inputAgain;
        private bool ending;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / Mathf.Max(0.1f, attackSpeedStat);
            StartAimMode(duration + 1f);
            PlayAnimation("Gesture, Override", animationName, "Swipe.playbackRate", duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (inputBank && inputBank.skill1.justPressed)
            {
                inputAgain = true;
            }
            if (!hasFired && fixedAge >= duration * attackStartFraction)
            {
                hasFired = true;
                FireAttack();
            }
            if (isAuthority && !ending && fixedAge >= duration)
            {
                ending = true;
                if (inputBank && inputBank.skill1.down)
                {
                    inputAgain = true;
                }
                SetNextState();
            }
        }

        /// <summary>The swing: sound, effect and, on the authority, damage to each enemy in reach.</summary>
        public virtual void FireAttack()
        {
            if (!string.IsNullOrEmpty(swingSound))
            {
                Util.PlaySound(swingSound, gameObject);
            }
            if (Modules.Asset.armSwingEffect)
            {
                EffectManager.SimpleMuzzleFlash(Modules.Asset.armSwingEffect, gameObject, swingMuzzle, true);
            }
            if (!isAuthority)
            {
                return;
            }

            Vector3 forward = GetAimRay().direction;
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : transform.forward;
            SphereSearch search = new SphereSearch
            {
                origin = characterBody.corePosition + forward * hitReach,
                radius = hitRadius,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.Collide
            };
            bool crit = RollCrit();
            foreach (HurtBox hurtBox in search.RefreshCandidates()
                .FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(GetTeam()))
                .FilterCandidatesByDistinctHurtBoxEntities()
                .GetHurtBoxes())
            {
                HealthComponent victim = hurtBox.healthComponent;
                if (!victim || !victim.alive)
                {
                    continue;
                }
                victim.TakeDamage(new DamageInfo
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    damage = damageCoefficient * damageStat,
                    crit = crit,
                    procCoefficient = 1f,
                    position = hurtBox.transform.position,
                    force = forward * pushForce,
                    damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, damageSource),
                    damageColorIndex = DamageColorIndex.Default
                });
                OnHitEnemy(victim);
            }
        }

        protected virtual void OnHitEnemy(HealthComponent victim)
        {
        }

        /// <summary>Called once when the swing ends.</summary>
        public virtual void SetNextState()
        {
            outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}

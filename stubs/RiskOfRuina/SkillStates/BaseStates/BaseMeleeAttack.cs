// Stand-in for the Risk of Ruina mod's base melee state: one 0.5 s swing (scaled by attack speed) that hits once
// at 40% of it (every enemy within 2.5 m of a point 1.5 m in front of her), then picks what comes next.
using EntityStates;
using RiskOfRuinaMod.Modules;
using RoR2;
using UnityEngine;

namespace RiskOfRuinaMod.SkillStates.BaseStates
{
    public class BaseMeleeAttack : BaseSkillState
    {
        protected float damageCoefficient = 1f;
        protected string swingMuzzle = "SwingRight";
        protected string animationName = "Swipe1";
        protected string swingSound = "";

        protected float duration;
        private bool hasFired;
        // Set when the primary button is pressed again, or still held when the swing ends.
        protected bool inputAgain;
        private bool ending;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = 0.5f / Mathf.Max(0.1f, attackSpeedStat);
            StartAimMode(duration + 1f);
            PlayAnimation("Gesture, Override", animationName, "Swipe.playbackRate", duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            inputAgain |= inputBank && inputBank.skill1.justPressed;
            if (!hasFired && fixedAge >= duration * 0.4f)
            {
                hasFired = true;
                FireAttack();
            }
            if (isAuthority && !ending && fixedAge >= duration)
            {
                ending = true;
                inputAgain |= inputBank && inputBank.skill1.down;
                SetNextState();
            }
        }

        /// <summary>The swing: sound, effect and, on the authority, damage to each enemy in reach.</summary>
        public virtual void FireAttack()
        {
            Util.PlaySound(swingSound, gameObject);
            EffectManager.SimpleMuzzleFlash(Asset.armSwingEffect, gameObject, swingMuzzle, true);
            if (!isAuthority)
            {
                return;
            }

            Vector3 forward = GetAimRay().direction;
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : transform.forward;
            SphereSearch search = new SphereSearch
            {
                origin = characterBody.corePosition + forward * 1.5f,
                radius = 2.5f,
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
                    position = hurtBox.transform.position,
                    force = forward * 300f,
                    damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary)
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

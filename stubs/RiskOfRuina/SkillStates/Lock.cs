// Stand-in for the Risk of Ruina mod's Lock: the nearest enemy in front of her within 40 m is hit for 300%
// and, if it lives, Locked in place.
using EntityStates;
using RiskOfRuinaMod.Modules.Misc;
using RoR2;
using UnityEngine;

namespace RiskOfRuinaMod.SkillStates
{
    public class Lock : BaseSkillState
    {
        public const float DamageCoefficient = 3f;
        public const float Range = 40f;
        /// <summary>Targets must lie within this angle of her aim.</summary>
        public const float MaxAngle = 30f;
        private const float BaseDuration = 0.6f;

        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = BaseDuration / Mathf.Max(0.1f, attackSpeedStat);
            StartAimMode(duration + 1f);
            PlayAnimation("Gesture, Override", "CastLock", "Spell.playbackRate", duration);
            Util.PlaySound("Play_Arbiter_Lock", gameObject);
            if (isAuthority)
            {
                Fire();
            }
        }

        private void Fire()
        {
            Ray aim = GetAimRay();
            CharacterBody target = null;
            float best = float.MaxValue;
            TeamIndex team = GetTeam();
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || body == characterBody || !body.healthComponent || !body.healthComponent.alive
                    || !TeamManager.IsTeamEnemy(team, body.teamIndex))
                {
                    continue;
                }
                Vector3 to = body.corePosition - aim.origin;
                float distance = to.magnitude;
                if (distance > Range || distance < 0.001f || Vector3.Angle(aim.direction, to) > MaxAngle || distance >= best)
                {
                    continue;
                }
                best = distance;
                target = body;
            }
            if (!target)
            {
                EngineLoop.Report("info", gameObject.name + "'s Lock found no target");
                return;
            }

            target.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = gameObject,
                inflictor = gameObject,
                damage = DamageCoefficient * damageStat,
                crit = RollCrit(),
                procCoefficient = 1f,
                position = target.corePosition,
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary),
                damageColorIndex = DamageColorIndex.Default
            });
            LockState.Apply(target);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}

// Stand-in for the Risk of Ruina mod's Lock: the nearest enemy within 30 degrees of her aim and 40 m is hit
// for 300% and, if it lives, Locked in place.
using RiskOfRuinaMod.Modules.Misc;
using RiskOfRuinaMod.SkillStates.BaseStates;
using RoR2;
using UnityEngine;

namespace RiskOfRuinaMod.SkillStates
{
    public class Lock : BaseCastState
    {
        public Lock() : base(0.6f, 0f, "CastLock", "Spell.playbackRate", "Play_Arbiter_Lock")
        {
        }

        protected override void Fire()
        {
            Ray aim = GetAimRay();
            CharacterBody target = null;
            float best = 40f;
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                Vector3 to = body ? body.corePosition - aim.origin : Vector3.zero;
                float distance = to.magnitude;
                if (distance > 0.001f && distance < best && Vector3.Angle(aim.direction, to) <= 30f && body != characterBody
                    && body.healthComponent && body.healthComponent.alive && TeamManager.IsTeamEnemy(GetTeam(), body.teamIndex))
                {
                    best = distance;
                    target = body;
                }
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
                damage = 3f * damageStat,
                crit = RollCrit(),
                position = target.corePosition,
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary)
            });
            LockState.Apply(target);
        }
    }
}

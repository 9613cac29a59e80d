// Stand-in for the Risk of Ruina mod's Pillar: places the pillar projectile on the ground where she aims.
using EntityStates;
using RiskOfRuinaMod.Modules;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace RiskOfRuinaMod.SkillStates
{
    public class Pillar : BaseSkillState
    {
        public const float MaxDistance = 60f;
        private const float BaseDuration = 0.5f;

        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = BaseDuration / Mathf.Max(0.1f, attackSpeedStat);
            StartAimMode(duration + 1f);
            PlayAnimation("Gesture, Override", "CastPillar", "Spell.playbackRate", duration);
            Util.PlaySound("Play_Arbiter_Pillar", gameObject);
            if (isAuthority && Projectiles.pillarPrefab)
            {
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = Projectiles.pillarPrefab,
                    position = GroundPoint(),
                    rotation = Quaternion.identity,
                    owner = gameObject,
                    damage = damageStat,
                    force = 0f,
                    crit = RollCrit()
                });
            }
        }

        // The world point she aims at; if the aim hits nothing, the ground below a point 30 m out (or level with her feet).
        private Vector3 GroundPoint()
        {
            Ray aim = GetAimRay();
            if (Physics.Raycast(aim.origin, aim.direction, out RaycastHit hit, MaxDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return hit.point;
            }
            Vector3 point = aim.GetPoint(MaxDistance * 0.5f);
            if (Physics.Raycast(point + Vector3.up * 50f, Vector3.down, out hit, 200f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return hit.point;
            }
            point.y = characterBody.footPosition.y;
            return point;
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

// Stand-in for the Risk of Ruina mod's Pillar: places the pillar projectile on the ground where she aims.
using RiskOfRuinaMod.Modules;
using RiskOfRuinaMod.SkillStates.BaseStates;
using RoR2;
using UnityEngine;

namespace RiskOfRuinaMod.SkillStates
{
    public class Pillar : BaseCastState
    {
        public Pillar() : base(0.5f, 0f, "CastPillar", "Spell.playbackRate", "Play_Arbiter_Pillar")
        {
        }

        // At the world point she aims at within 60 m; else on the ground below a point 30 m out, or level with her feet.
        protected override void Fire()
        {
            Ray aim = GetAimRay();
            Vector3 point = aim.GetPoint(30f);
            if (Physics.Raycast(aim.origin, aim.direction, out RaycastHit hit, 60f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                || Physics.Raycast(point + Vector3.up * 50f, Vector3.down, out hit, 200f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                point = hit.point;
            }
            else
            {
                point.y = characterBody.footPosition.y;
            }
            FireProjectile(Projectiles.pillarPrefab, point, RollCrit());
        }
    }
}

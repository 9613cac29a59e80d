// Stand-in for the Risk of Ruina mod's shockwave zone: when it starts, the server makes the enemies in its
// radius Feeble for 6 s, shields the allies with a share of their full barrier and, when set to, destroys
// the projectiles of other teams; then it lingers a moment and removes itself.
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RiskOfRuinaMod.Modules.Misc
{
    public class ArbiterShockwaveController : MonoBehaviour
    {
        internal const float Lifetime = 1f;

        public float radius = 25f;
        public float barrierAmount = 0.1f;
        public bool destroyProjectiles = true;

        private float age;

        private void Start()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            TeamFilter filter = GetComponent<TeamFilter>();
            TeamIndex team = filter ? filter.teamIndex : TeamIndex.None;
            Vector3 center = transform.position;
            int feeble = 0, shielded = 0, cleared = 0;

            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                HealthComponent health = body ? body.healthComponent : null;
                if (!health || !health.alive || (body.corePosition - center).sqrMagnitude > radius * radius)
                {
                    continue;
                }
                if (body.teamIndex == team)
                {
                    health.AddBarrier(health.fullBarrier * barrierAmount);
                    shielded++;
                }
                else if (TeamManager.IsTeamEnemy(team, body.teamIndex))
                {
                    body.AddTimedBuff(Buffs.feebleDebuff, 6f);
                    feeble++;
                }
            }

            Collider[] hits = destroyProjectiles
                ? Physics.OverlapSphere(center, radius, LayerIndex.projectile.mask, QueryTriggerInteraction.Collide) : new Collider[0];
            foreach (Collider hit in hits)
            {
                ProjectileController projectile = hit ? hit.GetComponentInParent<ProjectileController>() : null;
                if (projectile && projectile.gameObject != gameObject && !(projectile.teamFilter && projectile.teamFilter.teamIndex == team))
                {
                    EffectManager.SpawnEffect(Asset.fairyDeleteEffect, new EffectData { origin = projectile.transform.position }, true);
                    Destroy(projectile.gameObject);
                    cleared++;
                }
            }

            EngineLoop.Report("info", name + " (radius " + radius.ToString("F1") + "): " + feeble + " Feeble, "
                + shielded + " shielded, " + cleared + " projectiles destroyed");
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= Lifetime)
            {
                Destroy(gameObject);
            }
        }
    }
}

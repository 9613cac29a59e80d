// Stand-in for the Risk of Ruina mod's shockwave zone: when it starts, the server makes the enemies in its
// radius Feeble, shields the allies with a share of their full barrier and, when set to, destroys the
// projectiles of other teams; then it lingers a moment and removes itself.
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RiskOfRuinaMod.Modules.Misc
{
    public class ArbiterShockwaveController : MonoBehaviour
    {
        internal const float Lifetime = 1f;
        internal const float FeebleDuration = 6f;

        public float radius = 25f;
        /// <summary>The share of each ally's full barrier they gain.</summary>
        public float barrierAmount = 0.1f;
        public bool destroyProjectiles = true;

        private float age;

        private void Start()
        {
            if (NetworkServer.active)
            {
                Pulse();
            }
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= Lifetime)
            {
                Destroy(gameObject);
            }
        }

        private void Pulse()
        {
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
                TeamIndex other = body.teamIndex;
                if (other == team)
                {
                    health.AddBarrier(health.fullBarrier * barrierAmount);
                    shielded++;
                }
                else if (TeamManager.IsTeamEnemy(team, other))
                {
                    body.AddTimedBuff(Buffs.feebleDebuff, FeebleDuration);
                    feeble++;
                }
            }

            if (destroyProjectiles)
            {
                foreach (Collider hit in Physics.OverlapSphere(center, radius, LayerIndex.projectile.mask, QueryTriggerInteraction.Collide))
                {
                    ProjectileController projectile = hit ? hit.GetComponentInParent<ProjectileController>() : null;
                    if (!projectile || projectile.gameObject == gameObject
                        || (projectile.teamFilter && projectile.teamFilter.teamIndex == team))
                    {
                        continue;
                    }
                    if (Asset.fairyDeleteEffect)
                    {
                        EffectManager.SpawnEffect(Asset.fairyDeleteEffect, new EffectData { origin = projectile.transform.position }, true);
                    }
                    Destroy(projectile.gameObject);
                    cleared++;
                }
            }

            EngineLoop.Report("info", name + " (radius " + radius.ToString("F1") + "): " + feeble + " Feeble, "
                + shielded + " shielded, " + cleared + " projectiles destroyed");
        }
    }
}

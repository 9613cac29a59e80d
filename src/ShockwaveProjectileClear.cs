/*
 * Acts once, in Start, and only on the server. It needs an ArbiterShockwaveController and a
 * TeamFilter on the same object. It sphere-checks the projectile layer at the wave's radius,
 * trigger colliders included, and destroys each distinct projectile whose team differs from the
 * wave's.
 */
using System.Collections.Generic;
using RiskOfRuinaMod.Modules;
using RiskOfRuinaMod.Modules.Misc;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ArbiterRework
{
    // A shockwave removes every projectile of another team inside its radius, each
    // with the fairy-delete puff.
    public class ShockwaveProjectileClear : MonoBehaviour
    {
        void Start()
        {
            if (!NetworkServer.active) return;

            ArbiterShockwaveController wave = GetComponent<ArbiterShockwaveController>();
            TeamFilter team = GetComponent<TeamFilter>();
            if (!wave || !team) return;

            Vector3 position = transform.position;
            float radius = wave.radius;
            // A projectile with several colliders is hit more than once; the set ensures each one
            // gets a single puff and a single Destroy.
            HashSet<ProjectileController> cleared = new HashSet<ProjectileController>();

            Collider[] hits = Physics.OverlapSphere(position, radius, LayerIndex.projectile.mask,
                QueryTriggerInteraction.Collide);
            foreach (Collider hit in hits)
            {
                ProjectileController target = hit ? hit.GetComponentInParent<ProjectileController>() : null;
                if (!target || !cleared.Add(target)) continue;
                // A projectile without a TeamFilter counts as team −1, which never matches, so it
                // is always cleared.
                if ((target.teamFilter ? (int)target.teamFilter.teamIndex : -1) == (int)team.teamIndex)
                    continue;

                if (Asset.fairyDeleteEffect)
                    EffectManager.SpawnEffect(Asset.fairyDeleteEffect,
                        new EffectData { origin = target.transform.position, scale = 4f }, true);
                Object.Destroy(target.gameObject);
            }
        }
    }
}

/*
 * Runs only on the server and needs a TeamFilter on the same object to know which team to shield.
 * The radius comes from an ArbiterPillarController on that object when one is present.
 */
using RiskOfRuinaMod.Modules.Misc;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ArbiterRework
{
    // Every 0.25 s, each living member of the pillar's team inside its radius gains
    // barrier at 3% of their full barrier per second. Without a pillar the radius is 25 m.
    public class PillarBarrier : MonoBehaviour
    {
        ArbiterPillarController pillar;
        TeamFilter teamFilter;
        float timer;

        void Awake()
        {
            pillar = GetComponent<ArbiterPillarController>();
            teamFilter = GetComponent<TeamFilter>();
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active || !teamFilter) return;

            timer -= Time.fixedDeltaTime;
            // Timer starts at zero, so the first FixedUpdate ticks at once; after that the
            // countdown restarts at 0.25 s.
            if (timer > 0f) return;
            timer = Values.pillarBarrierInterval;

            float radius = pillar ? pillar.calculatedRadius : 25f;
            // A calculatedRadius of zero or less falls back to the controller's base radius.
            if (radius <= 0f && pillar) radius = pillar.radius;
            float radiusSqr = radius * radius;
            Vector3 position = transform.position;

            foreach (TeamComponent ally in TeamComponent.GetTeamMembers(teamFilter.teamIndex))
            {
                if (!ally || (ally.transform.position - position).sqrMagnitude > radiusSqr) continue;

                HealthComponent health = ally.body ? ally.body.healthComponent : null;
                // Worked: with fullBarrier 100, each tick adds 100 × 0.03 × 0.25 = 0.75, which is
                // 3 per second over four ticks.
                if (health && health.alive) health.AddBarrier(health.fullBarrier * Values.pillarBarrierFractionPerSecond * Values.pillarBarrierInterval);
            }
        }
    }
}

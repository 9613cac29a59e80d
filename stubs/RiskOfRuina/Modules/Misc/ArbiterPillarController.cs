// Stand-in for the Risk of Ruina mod's pillar: its radius grows to full over a second, everyone inside
// (enemies too) is sped up while they stay, and it lasts ten seconds.
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RiskOfRuinaMod.Modules.Misc
{
    public class ArbiterPillarController : MonoBehaviour
    {
        internal const float Lifetime = 10f;

        public float radius = 25f;
        [System.NonSerialized]
        public float calculatedRadius;

        private float age;
        private float tickTimer;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            calculatedRadius = radius * Mathf.Clamp01(age);

            tickTimer -= Time.fixedDeltaTime;
            if (tickTimer <= 0f && NetworkServer.active)
            {
                tickTimer = 0.5f;
                foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                {
                    if (body && body.healthComponent && body.healthComponent.alive
                        && (body.corePosition - transform.position).sqrMagnitude <= calculatedRadius * calculatedRadius)
                    {
                        // Refreshed each tick, so it runs out shortly after the body leaves.
                        body.AddTimedBuff(Buffs.pillarSpeedBuff, 1f);
                    }
                }
            }

            if (age >= Lifetime)
            {
                Destroy(gameObject);
            }
        }
    }
}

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
        private const float GrowDuration = 1f;
        private const float TickInterval = 0.5f;

        public float radius = 25f;
        /// <summary>The current radius: 0 when placed, radius after a second.</summary>
        [System.NonSerialized]
        public float calculatedRadius;

        private float age;
        private float tickTimer;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            calculatedRadius = radius * Mathf.Clamp01(age / GrowDuration);

            tickTimer -= Time.fixedDeltaTime;
            if (tickTimer <= 0f && NetworkServer.active)
            {
                tickTimer = TickInterval;
                Vector3 center = transform.position;
                foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                {
                    if (body && body.healthComponent && body.healthComponent.alive
                        && (body.corePosition - center).sqrMagnitude <= calculatedRadius * calculatedRadius)
                    {
                        // Refreshed each tick, so it runs out shortly after the body leaves.
                        body.AddTimedBuff(Buffs.pillarSpeedBuff, TickInterval * 2f);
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

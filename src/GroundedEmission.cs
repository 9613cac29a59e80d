/*
 * Turns a particle system's emission on only while a short downward ray from the host hits world
 * geometry, and off otherwise. The particle system must sit on the same GameObject by Awake, or
 * Update does nothing.
 */
using UnityEngine;

namespace ArbiterRework
{
    // Keeps a particle system emitting only while its host is within a short ray of the ground,
    // so it never emits while hanging in the air.
    internal class GroundedEmission : MonoBehaviour
    {
        const float CheckDistance = 0.6f;
        ParticleSystem ps;

        void Awake()
        {
            ps = GetComponent<ParticleSystem>();
        }

        void Update()
        {
            if (!ps) return;

            // Starts 0.3 above the host and reaches 0.9 down, so ground from 0.3 above to 0.6
            // below the host counts, even when the host sits slightly below the surface.
            bool grounded = Physics.Raycast(transform.position + Vector3.up * 0.3f, Vector3.down,
                                            CheckDistance + 0.3f, RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore);

            var emission = ps.emission;
            // The emission flag is written only when grounding changes, not every frame.
            if (emission.enabled != grounded) emission.enabled = grounded;
        }
    }
}

/*
 * Freezes an object at its spawn point. Awake stops Rigidbody and ProjectileSimple movement, and
 * every LateUpdate writes the stored position back.
 */
using RoR2.Projectile;
using UnityEngine;

namespace ArbiterRework
{
    // Holds an object where it spawned. Rigidbody gravity and ProjectileSimple motion
    // are turned off, and a late pass puts the transform back each frame.
    public class PinInPlace : MonoBehaviour
    {
        Vector3 position;

        void Awake()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body)
            {
                body.useGravity = false;
                body.velocity = Vector3.zero;
                body.isKinematic = true;
            }

            ProjectileSimple simple = GetComponent<ProjectileSimple>();
            if (simple)
            {
                simple.desiredForwardSpeed = 0f;
                simple.enabled = false;
            }

            position = transform.position;
        }

        /// <summary>
        /// Captured again in Start, so a move made between Awake and Start becomes the held
        /// position.
        /// </summary>
        void Start() => position = transform.position;
        void LateUpdate() => transform.position = position;
    }
}

// Stand-in for the Kinematic Character Controller motor: places the body, forces it off the ground for a
// moment and keeps the layers the body collides with.
using RoR2;
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public LayerMask CollidableLayers;
        [System.NonSerialized]
        private float ungroundUntil = float.NegativeInfinity;

        public Vector3 TransientPosition => transform.position;

        private void Awake()
        {
            RebuildCollidableLayers();
        }

        public void SetPosition(Vector3 position, bool bypassInterpolation = true)
        {
            transform.position = position;
        }

        public void SetRotation(Quaternion rotation, bool bypassInterpolation = true)
        {
            transform.rotation = rotation;
        }

        /// <summary>Keeps the motor from grounding for the given time.</summary>
        public void ForceUnground(float time = 0.1f)
        {
            ungroundUntil = Mathf.Max(ungroundUntil, Time.fixedTime + time);
        }

        public bool MustUnground() => Time.fixedTime < ungroundUntil;

        // Plain rule: the world always; bodies too, unless the body sits on a fake-actor layer.
        public void RebuildCollidableLayers()
        {
            int layer = gameObject.layer;
            int mask = LayerIndex.world.mask;
            if (layer != LayerIndex.fakeActor.intVal && layer != LayerIndex.playerFakeActor.intVal)
                mask |= LayerIndex.playerBody.mask | LayerIndex.enemyBody.mask | LayerIndex.defaultLayer.mask;
            CollidableLayers = mask;
        }
    }
}

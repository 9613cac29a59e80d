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

        private void Awake() => RebuildCollidableLayers();

        public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;

        // Keeps the motor from grounding for the given time.
        public void ForceUnground(float time = 0.1f) => ungroundUntil = Mathf.Max(ungroundUntil, Time.fixedTime + time);

        internal bool MustUnground() => Time.fixedTime < ungroundUntil;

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

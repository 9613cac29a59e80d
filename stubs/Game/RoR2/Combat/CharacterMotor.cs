// Stand-in for the game's CharacterMotor and CharacterDirection: velocity with gravity, walking on the
// ground found by a short ray against the world layer, root motion, jumps and forces; facing that turns
// toward the move vector.
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    [RequireComponent(typeof(KinematicCharacterMotor))]
    public class CharacterMotor : MonoBehaviour
    {
        private const float gravity = -30f, groundProbe = 0.1f, stepHeight = 0.5f, mass = 100f, airControl = 0.25f;

        public Vector3 velocity;
        public Vector3 rootMotion;
        public Vector3 moveDirection;
        [System.NonSerialized]
        private bool grounded;

        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();
        private CharacterBody body => GetComponent<CharacterBody>();
        public bool isGrounded => grounded;
        private float walkSpeed => body ? body.moveSpeed : 7f;
        private Vector3 FootOffset => (body ? body.footPosition : transform.position) - transform.position;

        private void Start() => grounded = ProbeGround(out _);

        /// <summary>
        /// This stub moves the transform itself and uses KinematicCharacterMotor only for
        /// MustUnground and ForceUnground. The game's CharacterMotor passes its velocity to
        /// KinematicCharacterMotor, which does the movement.
        /// </summary>
        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);
            Vector3 wanted = new Vector3(moveDirection.x, 0f, moveDirection.z) * walkSpeed;
            horizontal = Vector3.MoveTowards(horizontal, wanted, 80f * (grounded ? 1f : airControl) * dt);
            velocity.x = horizontal.x;
            velocity.z = horizontal.z;

            if (grounded && velocity.y <= 0f) velocity.y = 0f;
            else velocity.y += gravity * dt;

            transform.position += velocity * dt + rootMotion;
            rootMotion = Vector3.zero;

            grounded = false;
            if (velocity.y <= 0f && !Motor.MustUnground() && ProbeGround(out RaycastHit hit))
            {
                grounded = true;
                transform.position += Vector3.up * (hit.point.y - (transform.position.y + FootOffset.y));
                velocity.y = 0f;
            }
        }

        // A short ray down from just above the feet against the world layer.
        private bool ProbeGround(out RaycastHit hit)
        {
            Vector3 foot = transform.position + FootOffset;
            float lift = Mathf.Max(stepHeight, -velocity.y * Time.fixedDeltaTime + groundProbe);
            return Physics.Raycast(foot + Vector3.up * lift, Vector3.down, out hit, lift + groundProbe,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
        }

        // Launches the body at its jump power and its move speed along the move direction.
        public void Jump()
        {
            Motor.ForceUnground();
            velocity.y = body ? body.jumpPower : 15f;
            Vector3 along = new Vector3(moveDirection.x, 0f, moveDirection.z) * walkSpeed;
            if (along.sqrMagnitude > 0f)
            {
                velocity.x = along.x;
                velocity.z = along.z;
            }
            grounded = false;
        }

        public void ApplyForce(Vector3 force)
        {
            Vector3 change = force / mass;
            if (change.y > 0f && grounded)
            {
                Motor.ForceUnground();
                grounded = false;
            }
            velocity += change;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public Vector3 moveVector;
        [System.NonSerialized]
        private float yaw;
        [System.NonSerialized]
        private bool yawKnown;

        // The flattened facing; setting it turns the target at once.
        public Vector3 forward
        {
            get
            {
                EnsureYaw();
                return Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            }
            set
            {
                value.y = 0f;
                if (value.sqrMagnitude < 1e-6f) return;
                yaw = Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg;
                yawKnown = true;
                Apply();
            }
        }

        private void Awake() => EnsureYaw();

        private void EnsureYaw()
        {
            if (yawKnown) return;
            Vector3 f = Target().forward;
            yaw = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            yawKnown = true;
        }

        // The target transform, else the model base or model, else the body itself.
        private Transform Target()
        {
            if (targetTransform) return targetTransform;
            ModelLocator locator = GetComponent<ModelLocator>();
            if (locator && locator.modelBaseTransform) return locator.modelBaseTransform;
            if (locator && locator.modelTransform) return locator.modelTransform;
            return transform;
        }

        private void Apply() => Target().rotation = Quaternion.Euler(0f, yaw, 0f);

        private void FixedUpdate()
        {
            Vector3 move = new Vector3(moveVector.x, 0f, moveVector.z);
            if (move.sqrMagnitude < 1e-6f) return;
            EnsureYaw();
            float delta = Mathf.Repeat(Mathf.Atan2(move.x, move.z) * Mathf.Rad2Deg - yaw + 180f, 360f) - 180f;
            float step = 720f * Time.fixedDeltaTime;
            yaw += Mathf.Abs(delta) <= step ? delta : Mathf.Sign(delta) * step;
            Apply();
        }
    }
}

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
        public const float gravity = -30f;
        private const float groundProbe = 0.1f;
        private const float stepHeight = 0.5f;

        public Vector3 velocity;
        public Vector3 rootMotion;
        public Vector3 moveDirection;
        public float mass = 100f;
        public float airControl = 0.25f;
        public bool useGravity = true;
        public bool isFlying;
        public bool disableAirControlUntilCollision;
        [System.NonSerialized]
        public int jumpCount;
        [System.NonSerialized]
        private bool grounded;
        [System.NonSerialized]
        private KinematicCharacterMotor cachedMotor;
        [System.NonSerialized]
        private CharacterBody cachedBody;

        public KinematicCharacterMotor Motor
        {
            get
            {
                if (!cachedMotor)
                {
                    cachedMotor = GetComponent<KinematicCharacterMotor>();
                    if (!cachedMotor) cachedMotor = gameObject.AddComponent<KinematicCharacterMotor>();
                }
                return cachedMotor;
            }
        }

        public CharacterBody body => cachedBody ? cachedBody : (cachedBody = GetComponent<CharacterBody>());
        public bool isGrounded => grounded;
        public float walkSpeed => body ? body.moveSpeed : 7f;

        private Vector3 FootOffset => (body ? body.footPosition : transform.position) - transform.position;

        private void Start()
        {
            grounded = ProbeGround(out _);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            float acceleration = body ? body.acceleration : 80f;

            Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);
            Vector3 wanted = new Vector3(moveDirection.x, 0f, moveDirection.z) * walkSpeed;
            if (!disableAirControlUntilCollision || grounded)
                horizontal = Vector3.MoveTowards(horizontal, wanted, acceleration * (grounded ? 1f : airControl) * dt);
            velocity.x = horizontal.x;
            velocity.z = horizontal.z;

            if (grounded && velocity.y <= 0f) velocity.y = 0f;
            else if (useGravity && !isFlying) velocity.y += gravity * dt;

            transform.position += velocity * dt + rootMotion;
            rootMotion = Vector3.zero;

            bool wasGrounded = grounded;
            if (velocity.y > 0f || Motor.MustUnground())
            {
                grounded = false;
            }
            else if (ProbeGround(out RaycastHit hit))
            {
                grounded = true;
                transform.position += Vector3.up * (hit.point.y - (transform.position.y + FootOffset.y));
                velocity.y = 0f;
            }
            else
            {
                grounded = false;
            }
            if (grounded)
            {
                jumpCount = 0;
                disableAirControlUntilCollision = false;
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

        /// <summary>Launches the body at its jump power (scaled) and its move speed along the move direction.</summary>
        public void Jump(float horizontalMultiplier = 1f, float verticalMultiplier = 1f, bool vault = false)
        {
            float power = body ? body.jumpPower : 15f;
            Motor.ForceUnground();
            velocity.y = power * verticalMultiplier;
            Vector3 along = new Vector3(moveDirection.x, 0f, moveDirection.z) * (walkSpeed * horizontalMultiplier);
            if (along.sqrMagnitude > 0f)
            {
                velocity.x = along.x;
                velocity.z = along.z;
            }
            grounded = false;
            jumpCount++;
        }

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            Vector3 change = force / Mathf.Max(0.01f, mass);
            if (change.y > 0f && grounded)
            {
                Motor.ForceUnground();
                grounded = false;
            }
            velocity += change;
            if (disableAirControlUntilCollision) this.disableAirControlUntilCollision = true;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public float turnSpeed = 720f;
        public Vector3 moveVector;
        [System.NonSerialized]
        private float yaw;
        [System.NonSerialized]
        private bool yawKnown;

        /// <summary>The flattened facing; setting it turns the target at once.</summary>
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
            Transform t = Target();
            Vector3 f = t ? t.forward : Vector3.forward;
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

        private void Apply()
        {
            Transform t = Target();
            if (t) t.rotation = Quaternion.Euler(0f, yaw, 0f);
        }

        private void FixedUpdate()
        {
            Vector3 move = new Vector3(moveVector.x, 0f, moveVector.z);
            if (move.sqrMagnitude < 1e-6f) return;
            EnsureYaw();
            float target = Mathf.Atan2(move.x, move.z) * Mathf.Rad2Deg;
            float delta = Mathf.Repeat(target - yaw + 180f, 360f) - 180f;
            float step = turnSpeed * Time.fixedDeltaTime;
            yaw += Mathf.Abs(delta) <= step ? delta : Mathf.Sign(delta) * step;
            Apply();
        }
    }
}

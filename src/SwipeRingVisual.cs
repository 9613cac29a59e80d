/*
 * Plays a spinning sweep-ring burst around a character's feet, with two delayed echo sounds. Spawn
 * clones the game's swing effect three times under an inactive holder, strips the components that
 * would destroy or network each copy, moves the copies into a rig that carries this component, and
 * starts their particles. Each frame, Update keeps the rig on the body's feet, eases its scale
 * from 30% of the radius to the full radius, turns it toward SpinDegrees, plays each echo once,
 * and removes the rig when Lifetime is reached. If the asset is missing, a GroundShockwaveVisual
 * is spawned instead.
 */
using RiskOfRuinaMod.Modules;
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    // Three of vanilla's own sweep rings, fanned 120 degrees apart to read as one heavy swipe,
    // scaled up so the swing's reach matches the swipe's real area. Pinwheeling while they
    // expand and two delayed echo sounds are added on top.
    internal class SwipeRingVisual : MonoBehaviour
    {
        private const int SwipeCount = 3;

        // Vanilla's sweep ring reads as a ~3 m ring at scale 1.
        private const float NativeReach = 3f;

        // The burst expands fast, reaches full size, and holds for a beat before cutting out:
        // a swipe is a snap, not a slow closing curtain.
        private const float ExpandTime = 0.11f;
        /// <summary>
        /// The rig starts at 30% of its final size, so the ring appears already open rather than as
        /// a point.
        /// </summary>
        private const float StartFraction = 0.3f;
        /// <summary>
        /// The total turn, reached at Lifetime: the rig ends 70 degrees from where it began,
        /// clockwise or anticlockwise at random.
        /// </summary>
        private const float SpinDegrees = 70f;
        /// <summary>
        /// The rig is destroyed at this age whether or not the borrowed particles have finished.
        /// </summary>
        private const float Lifetime = 0.35f;

        private float radius;
        private float age;
        /// <summary>
        /// Either -1 or 1. It chooses which way the rig spins.
        /// </summary>
        private float spinDirection;
        private const float Height = 0.4f;

        /// <summary>
        /// Null after the body is destroyed. The rig then stays where it last was, and no more
        /// echoes play.
        /// </summary>
        private CharacterBody follow;

        // The two echoes are scheduled off the burst's timeline rather than played back-to-back.
        private const float Echo1Delay = 0.04f;
        private const float Echo2Delay = 0.1f;
        /// <summary>
        /// Counts from 0 to 2 so each echo plays only once. Both echoes can play in the same frame
        /// if that frame's age has already passed 0.1 s.
        /// </summary>
        private int echoesPlayed;

        internal static void Spawn(CharacterBody body, float radius)
        {
            if (!body)
            {
                return;
            }

            Vector3 baseCenter = body.footPosition + Vector3.up * Height;
            GameObject sweep = Asset.armSwingEffect;
            if (!sweep)
            {
                // Without the vanilla asset there is nothing to borrow: keep the cast visible
                // with the mod's own shockwave rather than going dark.
                GroundShockwaveVisual.Spawn(baseCenter, radius, 6, 1f);
                return;
            }

            GameObject rig = new GameObject("ArbiterSwipeRing");
            rig.transform.position = baseCenter;
            SwipeRingVisual visual = rig.AddComponent<SwipeRingVisual>();
            visual.radius = radius;
            visual.follow = body;
            visual.spinDirection = Random.value < 0.5f ? -1f : 1f;

            // Instantiate under an inactive holder, strip the effect, timer and network
            // components, and only then move the copies into the rig.
            GameObject holder = new GameObject("Holder");
            // Awake and OnEnable do not run under an inactive parent, so the stripped components
            // never act on the copies.
            holder.SetActive(false);
            // One random yaw for the whole burst. The three copies are then offset by 0, 120 and
            // 240 degrees from it.
            float baseYaw = Random.Range(0f, 360f);
            for (int i = 0; i < SwipeCount; i++)
            {
                GameObject instance = Object.Instantiate(sweep, holder.transform);
                foreach (EffectComponent ec in instance.GetComponentsInChildren<EffectComponent>(true))
                {
                    // DestroyImmediate is needed because Destroy only takes effect at the end of
                    // the frame, after the copy has been moved into the active rig.
                    Object.DestroyImmediate(ec);
                }
                foreach (DestroyOnTimer dt in instance.GetComponentsInChildren<DestroyOnTimer>(true))
                {
                    Object.DestroyImmediate(dt);
                }
                foreach (UnityEngine.Networking.NetworkIdentity network in instance.GetComponentsInChildren<UnityEngine.Networking.NetworkIdentity>(true))
                {
                    Object.DestroyImmediate(network);
                }

                // Each particle system is switched to local space and to hierarchy scaling, laid
                // flat and recentred, and then the whole rig inherits the swipe's own yaw, scale,
                // and height.
                foreach (ParticleSystem particles in instance.GetComponentsInChildren<ParticleSystem>(true))
                {
                    ParticleSystem.MainModule main = particles.main;
                    // Local space makes existing particles move with the rig as it follows the
                    // body and spins, and Hierarchy scaling lets the rig's localScale resize them.
                    main.simulationSpace = ParticleSystemSimulationSpace.Local;
                    main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                    // The copies do not start when they are activated. They are started at the end
                    // of Spawn, once the starting scale has been applied.
                    main.playOnAwake = false;
                    ParticleSystem.ShapeModule shape = particles.shape;
                    shape.enabled = false;
                    particles.transform.localPosition = Vector3.zero;
                    particles.transform.localRotation = Quaternion.Euler(270f, 0f, 0f);
                }

                instance.transform.SetParent(rig.transform, false);
                instance.transform.localPosition = Vector3.zero;
                instance.transform.localRotation = Quaternion.Euler(0f, baseYaw + i * 360f / SwipeCount, 0f);
                // A unit scale leaves the rig's scale as the only thing that sizes the swipe.
                instance.transform.localScale = Vector3.one;
            }

            // The holder is empty once every copy has been moved out of it.
            Object.Destroy(holder);
            // Applying the scale at age 0 before Play makes the first particles appear at 30%
            // size: a radius of 6 gives a rig scale of 0.6, which grows to 2 at full size.
            visual.ApplyScale();

            foreach (ParticleSystem particles in rig.GetComponentsInChildren<ParticleSystem>(true))
            {
                // Passing false handles one system at a time, because this loop already visits
                // every nested system.
                particles.Clear(false);
                particles.Play(false);
            }
        }

        private void ApplyScale()
        {
            float t = Mathf.Clamp01(age / ExpandTime);
            // A quadratic ease-out: at half of ExpandTime, t is 0.5, eased is 0.75, and the scale
            // is radius × (0.3 + 0.7 × 0.75) = 0.825 × radius.
            float eased = 1f - (1f - t) * (1f - t);
            float scale = radius * Mathf.Lerp(StartFraction, 1f, eased);
            transform.localScale = Vector3.one * (scale / NativeReach);
            // This sets the world rotation outright rather than adding to it. The copies' fan
            // angles are local, so they stay 120 degrees apart while the rig turns.
            transform.rotation = Quaternion.Euler(0f, spinDirection * SpinDegrees * Mathf.Clamp01(age / Lifetime), 0f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= Lifetime)
            {
                Object.Destroy(gameObject);
                return;
            }
            if (follow)
            {
                transform.position = follow.footPosition + Vector3.up * Height;
            }
            ApplyScale();
            PlayEchoes();
        }

        // Plays the two echo sounds, each once its delay has passed.
        private void PlayEchoes()
        {
            // With no sound bank or no body, the echoes are skipped for this frame, and
            // echoesPlayed stays where it was.
            if (!ReworkSounds.bankLoaded || !follow)
            {
                return;
            }

            if (echoesPlayed == 0 && age >= Echo1Delay)
            {
                echoesPlayed = 1;
                Util.PlaySound(ReworkSounds.SwipeEcho1, follow.gameObject);
            }
            if (echoesPlayed == 1 && age >= Echo2Delay)
            {
                echoesPlayed = 2;
                Util.PlaySound(ReworkSounds.SwipeEcho2, follow.gameObject);
            }
        }
    }
}

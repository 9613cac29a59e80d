/*
 * Builds the glowing hover and walking particles on a character model and plays a looping hover
 * sound only while flying. AddTo creates a hidden "JetOn" child with a downward cone of motes and
 * a still glow, adds a "WalkEnergy" emitter at the feet, and registers JetOn in the model's
 * ChildLocator so it can be found by name. TrimColoredEffects later finds these emitters by the
 * paths "JetOn/EnergyMotes", "JetOn/EnergyGlow" and "WalkEnergy", so renaming any of them stops
 * the recolouring. HoverSound is a separate component that checks the "Jet" state machine every
 * frame and starts or stops a Wwise loop to match it.
 */
using System.Linq;
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    internal static class HoverEnergyEffect
    {
        // Adds a child "JetOn" to the model for the vanilla JetpackOn state to keep
        // active while flying.
        internal static void AddTo(Transform modelTransform)
        {
            // Without the energy material nothing is built, because every emitter here renders
            // with it.
            if (!modelTransform || !FxUtil.EnergyMaterial)
            {
                return;
            }

            ChildLocator locator = modelTransform.GetComponent<ChildLocator>();
            // A JetOn entry that already exists ends the call before anything is built, so a
            // second call adds neither a second hover rig nor a second walk trail.
            if (!locator || locator.FindChild("JetOn"))
            {
                return;
            }

            GameObject jetOn = new GameObject("JetOn");
            // Passing false to SetParent makes the position and rotation set next relative to the
            // model rather than to the world.
            jetOn.transform.SetParent(modelTransform, false);
            jetOn.transform.localPosition = new Vector3(0f, 0.05f, 0f);
            // A cone shape emits along its local +Z, and a 90 degree pitch turns that axis to
            // point down the model, so the motes spray below the character.
            jetOn.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);

            AddMotes(jetOn.transform);
            AddGlow(jetOn.transform);
            // The rig starts hidden. Because its emitters play on awake, they start when JetOn is
            // switched on.
            jetOn.SetActive(false);
            // The walk trail is parented to the model rather than to JetOn, so hiding JetOn does
            // not hide it.
            AddWalkTrail(modelTransform);

            // Append and ToArray build a new array, since the locator only resolves names listed
            // in transformPairs.
            locator.transformPairs = locator.transformPairs
                .Append(new ChildLocator.NameTransformPair { name = "JetOn", transform = jetOn.transform })
                .ToArray();
        }

        private static void AddMotes(Transform parent)
        {
            GameObject go = new GameObject("EnergyMotes");
            go.transform.SetParent(parent, false);

            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // AddComponent can leave a new system playing with its default settings, and Unity
            // will not accept a new duration while the system plays, so it is stopped and cleared
            // before it is set up.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = ps.main;
            main.loop = true;
            main.playOnAwake = true;
            main.duration = 1f;
            // World space leaves each mote where it was emitted while the body moves on, which
            // draws a trail behind the flight.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.35f, 0.6f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(1.2f, 2.6f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.2f);
            main.startColor = new ParticleSystem.MinMaxGradient(FxUtil.EnergyColor, FxUtil.EnergyCoreColor);
            main.maxParticles = 60;

            ParticleSystem.EmissionModule emission = ps.emission;
            // At 34 per second with lives of up to 0.6 s, about 20 motes are alive at once, well
            // under the cap of 60.
            emission.rateOverTime = 34f;

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 22f;
            shape.radius = 0.22f;

            ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
            col.enabled = true;
            col.color = new ParticleSystem.MinMaxGradient(FxUtil.FadeGradient(Color.white, 0.9f, 0.1f));

            ParticleSystem.SizeOverLifetimeModule size = ps.sizeOverLifetime;
            size.enabled = true;
            // The curve scales each mote from full size down to 20% by the end of its life.
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.2f));

            ParticleSystemRenderer psr = go.GetComponent<ParticleSystemRenderer>();
            psr.sharedMaterial = FxUtil.EnergyMaterial;
            psr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            psr.receiveShadows = false;
        }

        private static void AddWalkTrail(Transform modelTransform)
        {
            GameObject go = new GameObject("WalkEnergy");
            go.transform.SetParent(modelTransform, false);
            // Just above the model's feet pivot, so motes pool at the soles.
            go.transform.localPosition = new Vector3(0f, 0.08f, 0f);

            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = ps.main;
            main.loop = true;
            main.playOnAwake = true;
            main.duration = 1f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 0.8f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.1f, 0.35f);   // barely moves, so they stay pooled
            main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.12f);
            main.startColor = new ParticleSystem.MinMaxGradient(FxUtil.EnergyColor, FxUtil.EnergyCoreColor);
            main.gravityModifier = -0.04f;   // a faint upward drift, so they read as hovering
            main.maxParticles = 40;

            ParticleSystem.EmissionModule emission = ps.emission;
            emission.rateOverTime = 0f;       // driven by distance travelled instead
            // At 2.2 motes per metre, a run at 10 m/s emits 22 per second, and with lives of up to
            // 0.8 s that leaves about 18 alive, within the cap of 40. Standing still emits none.
            emission.rateOverDistance = 2.2f;

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.25f;             // a wide puddle rather than a tight column

            ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
            col.enabled = true;
            col.color = new ParticleSystem.MinMaxGradient(FxUtil.FadeGradient(Color.white, 0.55f, 0.15f));

            ParticleSystem.SizeOverLifetimeModule size = ps.sizeOverLifetime;
            size.enabled = true;
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.3f));

            ParticleSystemRenderer psr = go.GetComponent<ParticleSystemRenderer>();
            psr.sharedMaterial = FxUtil.EnergyMaterial;
            psr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            psr.receiveShadows = false;

            go.AddComponent<GroundedEmission>();
        }

        private static void AddGlow(Transform parent)
        {
            GameObject go = new GameObject("EnergyGlow");
            go.transform.SetParent(parent, false);

            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = ps.main;
            main.loop = true;
            main.playOnAwake = true;
            main.duration = 1f;
            // Local space with zero speed keeps every glow particle fixed on the emitter, so the
            // halo moves with the model.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.startLifetime = 0.5f;
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.7f, 0.9f);
            main.startColor = new Color(FxUtil.EnergyColor.r, FxUtil.EnergyColor.g, FxUtil.EnergyColor.b, 0.35f);
            main.maxParticles = 8;

            ParticleSystem.EmissionModule emission = ps.emission;
            // At 8 per second with a life of 0.5 s, about 4 glow sprites overlap at any time.
            emission.rateOverTime = 8f;

            ParticleSystem.ShapeModule shape = ps.shape;
            // With the shape module off, every glow particle spawns at the emitter's origin.
            shape.enabled = false;

            ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
            col.enabled = true;
            col.color = new ParticleSystem.MinMaxGradient(FxUtil.FadeGradient(Color.white, 1f, 0.3f));

            ParticleSystemRenderer psr = go.GetComponent<ParticleSystemRenderer>();
            psr.sharedMaterial = FxUtil.EnergyMaterial;
            psr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            psr.receiveShadows = false;
        }
    }

    // Plays the sustained hover loop only while actually flying. It watches the vanilla jetpack
    // state machine, so it plays nothing while grounded.
    public class HoverSound : MonoBehaviour
    {
        // Fade time used when the loop is stopped.
        private const int FadeOutMs = 250;

        /// <summary>
        /// Stays null if the body has no state machine named "Jet". In that case flying is always
        /// false and the loop never starts.
        /// </summary>
        private EntityStateMachine jet;
        /// <summary>
        /// Zero means no loop is playing. Wwise uses 0 as its invalid playing ID, so if PlaySound
        /// fails the field stays 0 and the start is tried again on the next frame.
        /// </summary>
        private uint playingId;

        private void Start()
        {
            jet = EntityStateMachine.FindByCustomName(gameObject, "Jet");
        }

        private void Update()
        {
            bool flying = jet && jet.state is EntityStates.Mage.JetpackOn;
            // Starts the loop only once per flight: once the ID is non-zero, later frames skip
            // this branch until the loop is stopped.
            if (flying && playingId == 0 && ReworkSounds.bankLoaded)
            {
                playingId = Util.PlaySound(ReworkSounds.HoverLoop, gameObject);
            }
            else if (!flying && playingId != 0)
            {
                Stop();
            }
        }

        private void Stop()
        {
            if (playingId != 0)
            {
                // The loop fades out linearly over FadeOutMs before it ends. Clearing the ID
                // afterwards lets the next flight start a new loop.
                AkSoundEngine.StopPlayingID(playingId, FadeOutMs, AkCurveInterpolation.AkCurveInterpolation_Linear);
                playingId = 0;
            }
        }

        private void OnDisable()
        {
            // OnDisable also runs before the object is destroyed, so the loop cannot outlive the
            // character. If the component is enabled again mid-flight, Update starts a new loop.
            Stop();
        }
    }

    // Holds her arms out while she hovers. It watches the "Jet" state machine as HoverSound does: on
    // entering JetpackOn the arms-out "ChannelSpell" plays on the gesture layer and stays, and when the
    // hover ends "BufferEmpty" clears the layer.
    public class HoverArmPose : MonoBehaviour
    {
        private const string Layer = "Gesture, Override";

        /// <summary>
        /// Without a "Jet" machine or a model Animator the pose is never played.
        /// </summary>
        private EntityStateMachine jet;
        private Animator animator;
        private bool posed;

        private void Start()
        {
            jet = EntityStateMachine.FindByCustomName(gameObject, "Jet");
            CharacterBody body = GetComponent<CharacterBody>();
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            animator = model ? model.GetComponent<Animator>() : null;
        }

        private void Update()
        {
            if (!jet || !animator)
            {
                return;
            }

            bool flying = jet.state is EntityStates.Mage.JetpackOn;
            // Played only on a change, so the pose is not restarted every frame.
            if (flying != posed)
            {
                posed = flying;
                animator.Play(flying ? "ChannelSpell" : "BufferEmpty", animator.GetLayerIndex(Layer));
            }
        }
    }
}

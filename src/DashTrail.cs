/*
 * Draws a blink streak behind a moving transform on its own root object. Begin builds a mist
 * particle system, three trail ribbons and four pooled arc lines. Every frame the object follows
 * the target, records timestamped positions, and every ArcInterval draws a jagged arc from a
 * recent past position to the current one. Colours are refreshed each frame from the model's trim.
 * After End, or once the target is lost, emission stops and the object lingers for LingerTime so
 * trails and arcs fade, then destroys itself.
 */
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    // Blink streak with four decaying energy arcs.
    internal class DashTrail : MonoBehaviour
    {
        private const int ArcCount = 4;
        private const int ArcPoints = 6;
        private const float ArcLife = 0.12f;
        private const float ArcInterval = 0.05f;
        private const float HistoryTime = 0.18f;
        private const float LingerTime = 1f;

        private readonly LineRenderer[] arcs = new LineRenderer[ArcCount];
        /// <summary>
        /// Seconds since each arc was drawn; reaching ArcLife disables that arc.
        /// </summary>
        private readonly float[] arcAge = new float[ArcCount];
        /// <summary>
        /// Oldest-first position samples with matching times in historyTime; historyCount holds the
        /// valid length.
        /// </summary>
        private readonly Vector3[] history = new Vector3[16];
        private readonly float[] historyTime = new float[16];
        private Transform follow;
        private Color trim = FxUtil.EnergyColor;
        private Color core = FxUtil.EnergyCoreColor;
        private ParticleSystem mist;
        private int historyCount;
        /// <summary>
        /// Arcs are reused round-robin, so a new arc replaces the oldest one.
        /// </summary>
        private int nextArc;
        private float arcTimer;
        private bool stopped;
        private float stoppedAge;
        private CharacterModel colorSource;
        private TrailRenderer mistRibbon, energyRibbon, coreRibbon;

        internal static DashTrail Begin(Transform follow, CharacterModel colorSource = null)
        {
            if (!follow || !FxUtil.MistMaterial) return null;
            DashTrail trail = new GameObject("ArbiterDashTrail") { transform = { position = follow.position } }
                .AddComponent<DashTrail>();
            trail.follow = follow;
            trail.colorSource = colorSource;
            // Colours are resolved before Build, so the ribbons start in the trim colour.
            trail.UpdateColors();
            trail.Build();
            return trail;
        }

        private void UpdateColors()
        {
            if (!colorSource) return;
            trim = TrimColor.Of(colorSource);
            // Core is trim moved 45% toward white: trim (0, 0.5, 1) gives (0.45, 0.725, 1).
            core = Color.Lerp(trim, Color.white, 0.45f);
            // Gradients are reassigned every frame so rainbow trims keep cycling. Without a colour
            // source the defaults set in Build stay.
            if (energyRibbon) energyRibbon.colorGradient = RibbonGradient(trim, trim, 0.9f);
            if (coreRibbon) coreRibbon.colorGradient = RibbonGradient(core, trim, 1f);
        }

        private static Gradient RibbonGradient(Color start, Color end, float startAlpha)
        {
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(start, 0f), new GradientColorKey(end, 1f) },
                new[] { new GradientAlphaKey(startAlpha, 0f), new GradientAlphaKey(0f, 1f) });
            return gradient;
        }

        internal void End()
        {
            // Repeat calls do nothing, and existing particles and ribbon segments still fade out
            // naturally.
            if (stopped) return;
            stopped = true;
            if (mist)
            {
                var emission = mist.emission;
                emission.enabled = false;
            }
            if (mistRibbon) mistRibbon.emitting = false;
            if (energyRibbon) energyRibbon.emitting = false;
            if (coreRibbon) coreRibbon.emitting = false;
        }

        private TrailRenderer AddRibbon(string name, Material material, float time, float width,
            Color start, Color end)
        {
            GameObject o = new GameObject(name);
            o.transform.SetParent(transform, false);
            TrailRenderer trail = o.AddComponent<TrailRenderer>();
            trail.time = time;
            trail.minVertexDistance = 0.08f;
            // Hot at the mover, thinning to a point where it has scattered.
            trail.widthCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
            trail.widthMultiplier = width;
            trail.sharedMaterial = material;
            trail.textureMode = LineTextureMode.Stretch;
            trail.numCapVertices = 2;
            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trail.receiveShadows = false;
            trail.colorGradient = RibbonGradient(start, end, start.a);
            // Clears any segment recorded before the trail was placed.
            trail.Clear();
            return trail;
        }

        private void Build()
        {
            GameObject mistObj = new GameObject("Mist");
            mistObj.transform.SetParent(transform, false);
            mist = mistObj.AddComponent<ParticleSystem>();
            // A newly added system is already playing, and Unity rejects changing duration while
            // it plays, so it is stopped and cleared first.
            mist.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = mist.main;
            main.loop = true;
            main.playOnAwake = true;
            main.duration = 1f;
            // World space leaves puffs where they were emitted instead of dragging them with the
            // mover.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 0.8f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.1f, 0.5f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.35f, 0.75f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.startColor = FxUtil.MistColor;
            main.gravityModifier = new ParticleSystem.MinMaxCurve(-0.03f);
            main.maxParticles = 80;

            // Dense along the distance moved, by a constant count for any speed.
            var emission = mist.emission;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
            // About seven puffs per unit travelled, capped by maxParticles at 80.
            emission.rateOverDistance = new ParticleSystem.MinMaxCurve(7f);

            // Sphere scatter around the path, so puffs spread out instead of
            // forming a connected wall.
            var shape = mist.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.35f;

            // Fade out, growing and rising slightly as it scatters.
            var color = mist.colorOverLifetime;
            color.enabled = true;
            color.color = new ParticleSystem.MinMaxGradient(FxUtil.FadeGradient(Color.white, 0.75f, 0.15f));
            var size = mist.sizeOverLifetime;
            size.enabled = true;
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.8f, 1f, 1.6f));

            ParticleSystemRenderer pr = mistObj.GetComponent<ParticleSystemRenderer>();
            pr.sharedMaterial = FxUtil.MistMaterial;
            pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            pr.receiveShadows = false;
            mist.Play();

            // Connected ribbon: the soft mist body over the streak's path, with
            // a hot additive energy trim on top for the mover's colour.
            Material lineMaterial = FxUtil.LineMaterial ? FxUtil.LineMaterial : FxUtil.EnergyMaterial;
            Color mistSoft = FxUtil.MistColor;
            mistSoft.a = 0.85f;
            mistRibbon = AddRibbon("MistRibbon", FxUtil.MistMaterial, 0.55f, 1.3f, mistSoft, FxUtil.MistColor);
            Material solidMaterial = FxUtil.SolidLineMaterial ? FxUtil.SolidLineMaterial : lineMaterial;
            Color trimWide = trim; trimWide.a = 0.9f;
            energyRibbon = AddRibbon("EnergyRibbon", solidMaterial, 0.4f, 0.3f, trimWide, trim);
            Color trimCore = core; trimCore.a = 1f;
            coreRibbon = AddRibbon("EnergyCore", lineMaterial, 0.3f, 0.1f, trimCore, trim);
            for (int i = 0; i < ArcCount; i++)
            {
                GameObject arc = new GameObject("Arc" + i);
                arc.transform.SetParent(transform, false);
                LineRenderer line = arc.AddComponent<LineRenderer>();
                line.useWorldSpace = true;
                line.positionCount = ArcPoints;
                line.widthMultiplier = 0.035f;
                line.sharedMaterial = solidMaterial;
                line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                line.receiveShadows = false;
                line.enabled = false;
                arcs[i] = line;
                // Starting at ArcLife marks every arc as expired and free.
                arcAge[i] = ArcLife;
            }
        }

        private void Update()
        {
            float now = Time.time;
            // Runs even after stopping, so fading arcs and ribbons keep the current trim.
            UpdateColors();
            if (!stopped && follow)
            {
                transform.position = follow.position;
                RecordPosition(follow.position, now);
                arcTimer -= Time.deltaTime;
                if (arcTimer <= 0f)
                {
                    arcTimer = ArcInterval;
                    SpawnArc(now);
                }
            }
            else if (!stopped)
            {
                // A destroyed target ends the trail, starting the linger countdown.
                End();
            }

            for (int i = 0; i < ArcCount; i++)
            {
                LineRenderer arc = arcs[i];
                if (!arc.enabled) continue;
                arcAge[i] += Time.deltaTime;
                float t = Mathf.Clamp01(arcAge[i] / ArcLife);
                if (t >= 1f) { arc.enabled = false; continue; }
                Color c = Color.Lerp(Color.Lerp(trim, Color.white, 0.25f), trim, t);
                // Arcs start a quarter of the way toward white and fade to trim: at age 0.06, t is
                // 0.5 and alpha is 0.375.
                c.a = 0.75f * (1f - t);
                arc.startColor = c;
                arc.endColor = c;
            }

            if (stopped)
            {
                stoppedAge += Time.deltaTime;
                // Arcs and ribbons are still advanced while lingering until the object is
                // destroyed.
                if (stoppedAge >= LingerTime) Destroy(gameObject);
            }
        }

        private void RecordPosition(Vector3 position, float now)
        {
            if (historyCount == history.Length)
            {
                // When full, every sample shifts one slot left to drop the oldest, keeping the
                // newest last.
                System.Array.Copy(history, 1, history, 0, history.Length - 1);
                System.Array.Copy(historyTime, 1, historyTime, 0, historyTime.Length - 1);
                historyCount--;
            }
            history[historyCount] = position;
            historyTime[historyCount] = now;
            historyCount++;
        }

        private void SpawnArc(float now)
        {
            // An arc needs at least one past sample besides the head.
            if (historyCount < 2) return;

            int first = 0;
            while (first < historyCount - 1 && now - historyTime[first] > HistoryTime) first++;

            Vector3 head = history[historyCount - 1];
            // Integer Random.Range excludes its maximum, so the start is a past sample and never
            // the head itself.
            Vector3 start = history[Random.Range(first, historyCount - 1)];
            // Arcs shorter than 0.2 units are skipped while nearly still.
            if ((head - start).sqrMagnitude < 0.04f) return;

            // One vertical offset shifts the whole arc, so it stays straight in height.
            Vector3 vertical = Vector3.up * Random.Range(-0.5f, 0.4f);
            LineRenderer arc = arcs[nextArc];
            arcAge[nextArc] = 0f;
            nextArc = (nextArc + 1) % ArcCount;

            for (int p = 0; p < ArcPoints; p++)
            {
                float t = p / (float)(ArcPoints - 1);
                Vector3 point = Vector3.Lerp(start, head, t) + vertical;
                // Only interior points are jittered, so both ends stay on the path.
                if (p > 0 && p < ArcPoints - 1) point += Random.insideUnitSphere * 0.25f;
                arc.SetPosition(p, point);
            }
            arc.enabled = true;
        }
    }
}

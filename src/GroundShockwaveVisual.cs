/*
 * Draws a one-off ground discharge: a ring of dark mist pushed outward in steps and several bright
 * ground-hugging arcs that re-jitter rapidly and fade. Spawn builds the object and Init sets up a
 * burst-only mist system, puffs at the centre and builds the arcs. Update then eases the ring
 * radius from 0 to full over 0.22 s, emits mist each time the ring advances far enough,
 * re-randomises the arc points every 35 ms and redraws the arc gradient to match the expansion.
 * The arcs go invisible at 0.45 s, and the object destroys itself at 1.3 s.
 */
using UnityEngine;

namespace ArbiterRework
{
    // The Prototype Tea Set ground effect, recreated: the ground *itself* releases a ring of
    // black mist that expands outward, and around the ring a handful of bright jagged energy
    // arcs hold their shape, flicker, and fade. Deliberately not an explosion — no flash, no
    // blast, no flying energy — so it reads as the world discharging, not blowing up.
    internal class GroundShockwaveVisual : MonoBehaviour
    {
        const float ExpandTime = 0.22f;
        const float ArcLifetime = 0.45f;
        const float TotalLifetime = 1.3f;
        const float FlickerInterval = 0.035f;
        const int ArcPoints = 9;

        float radius;
        int mistCount;
        float age;
        float lastRingRadius;
        float flickerTimer;
        ParticleSystem mist;
        LineRenderer[] arcs;
        /// <summary>
        /// Grounded once in BuildArcs; each flicker adds jitter to these points without changing
        /// them.
        /// </summary>
        Vector3[][] arcBase;    // per arc, per point: the path it was drawn with
        Vector3[] arcSide;      // the sideways direction each arc kinks along
        /// <summary>
        /// Reused by every arc on every flicker, so flickering allocates no new arrays.
        /// </summary>
        readonly Vector3[] scratch = new Vector3[ArcPoints];

        internal static void Spawn(Vector3 center, float radius, int arcCount = 6, float mistDensity = 1f)
        {
            // Draws nothing if either shared material is missing.
            if (!FxUtil.MistMaterial || !FxUtil.LineMaterial) return;

            var go = new GameObject("ArbiterGroundShockwave");
            go.transform.position = center;
            var visual = go.AddComponent<GroundShockwaveVisual>();
            visual.Init(radius, arcCount, mistDensity);
        }

        void Init(float radius, int arcCount, float mistDensity)
        {
            this.radius = radius;
            // For example, a radius of 4 at density 1 gives 28 mist particles per full pass, and
            // anything small is raised to 6.
            mistCount = Mathf.Max(6, Mathf.RoundToInt(radius * 7f * mistDensity));
            // The particle cap leaves 8 spare slots above mistCount.
            mist = FxUtil.CreateBurstSystem(transform, "Mist", FxUtil.MistMaterial, mistCount + 8);
            var color = mist.colorOverLifetime;
            color.enabled = true;
            color.color = new ParticleSystem.MinMaxGradient(FxUtil.FadeGradient(Color.white, 1f, 0.15f));

            // Grows over its life, like mist spreading across the ground
            var size = mist.sizeOverLifetime;
            size.enabled = true;
            // Each mist particle grows from 0.7 to 1.4 times its start size over its life.
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.7f, 1f, 1.4f));

            mist.Play();
            EmitMist(0f, 4); // a small puff right at the source
            BuildArcs(arcCount);
        }

        void BuildArcs(int count)
        {
            arcs = new LineRenderer[count];
            arcBase = new Vector3[count][];
            arcSide = new Vector3[count];
            var center = transform.position;

            // Evenly spread around the ring, but each nudged by its own amount so the spacing
            // is not a mechanical pattern.
            float baseAngle = Random.Range(0f, 360f);
            for (int a = 0; a < count; a++)
            {
                // Example with 6 arcs: spacing is 60° from a random start, each arc shifted by up
                // to 18° either way.
                float angle = (baseAngle + a * 360f / count + Random.Range(-18f, 18f)) * Mathf.Deg2Rad;
                var outward = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                // The outward direction turned 90° in the ground plane, used as the side each arc
                // kinks toward.
                arcSide[a] = new Vector3(-outward.z, 0f, outward.x);

                var basePoints = new Vector3[ArcPoints];
                // Some stop a little short of the rim.
                float range = radius * Random.Range(0.8f, 1f);
                for (int i = 0; i < ArcPoints; i++)
                {
                    // Points run from 15% to 100% of the arc's range, so arcs begin a little way
                    // out from the centre.
                    float along = Mathf.Lerp(0.15f, 1f, i / (float)(ArcPoints - 1));
                    var p = center + outward * (range * along);
                    basePoints[i] = FxUtil.Ground(p, center.y) + Vector3.up * 0.12f;
                }
                arcBase[a] = basePoints;

                var lineObject = new GameObject("Arc" + a);
                lineObject.transform.SetParent(transform, false);
                var line = lineObject.AddComponent<LineRenderer>();
                line.sharedMaterial = FxUtil.LineMaterial;
                line.useWorldSpace = true;
                line.positionCount = ArcPoints;
                line.numCapVertices = 2;
                line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                line.receiveShadows = false;
                // Hot at the source, worn thin by the time it reaches the rim
                line.widthCurve = new AnimationCurve(new Keyframe(0f, 0.12f), new Keyframe(1f, 0.02f));
                arcs[a] = line;
            }
            // Sets the first arc positions right away so no arc renders at the origin before the
            // first Update.
            Flicker();
        }

        void Update()
        {
            age += Time.deltaTime;
            if (age >= TotalLifetime)
            {
                Destroy(gameObject);
                return;
            }

            // Quick but not instant: a pop-in out of nothing reads like an explosion, this is
            // a discharge making its way outward.
            float t = Mathf.Clamp01(age / ExpandTime);
            // Ease-out: with t = 0.5 and a radius of 4, the ring is at 0.75 × 4 = 3.
            float ringRadius = (1f - (1f - t) * (1f - t)) * radius; // eases outward, quick out and slows at the rim

            // Laid down as it goes, so the trail has a visible ring behind the leading edge.
            if (ringRadius > lastRingRadius + radius * 0.2f || (t >= 1f && lastRingRadius < radius))
            {
                // With mistCount 28, each step emits ceil(28 × 0.22) = 7 particles.
                EmitMist(ringRadius, Mathf.CeilToInt(mistCount * 0.22f));
                lastRingRadius = t >= 1f ? radius : ringRadius;
            }

            flickerTimer -= Time.deltaTime;
            if (flickerTimer <= 0f) Flicker();

            UpdateArcColors(t);
        }

        void EmitMist(float ringRadius, int count)
        {
            var center = transform.position;
            for (int i = 0; i < count; i++)
            {
                float angle = Random.Range(0f, Mathf.PI * 2f);
                var outward = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                // Scatters particles from 85% to 105% of the ring radius, so the ring edge looks
                // soft.
                float dist = ringRadius * Random.Range(0.85f, 1.05f);
                var ground = FxUtil.Ground(center + outward * dist, center.y) + Vector3.up * Random.Range(0.15f, 0.45f);

                var e = new ParticleSystem.EmitParams();
                e.position = ground;
                e.applyShapeToPosition = false;
                e.velocity = outward * Random.Range(0.8f, 2f) + Vector3.up * Random.Range(0.1f, 0.5f);
                // Size grows with the radius but stays between 0.6 and 3.5; a radius of 4 gives
                // 1.28 to 2.
                e.startSize = Mathf.Clamp(radius * Random.Range(0.32f, 0.5f), 0.6f, 3.5f);
                e.startLifetime = Random.Range(0.6f, 0.95f);
                e.startColor = FxUtil.MistColor;
                e.rotation = Random.Range(0f, 360f);
                mist.Emit(e, 1);
            }
        }

        void Flicker()
        {
            flickerTimer = FlickerInterval;
            for (int a = 0; a < arcs.Length; a++)
            {
                var basePoints = arcBase[a];
                for (int i = 0; i < ArcPoints; i++)
                {
                    // The first point is pinned sideways so each arc stays attached at its source;
                    // every point gets a vertical judder and all but the first a lateral kink.
                    float offset = (i == 0) ? 0f : Random.Range(-0.35f, 0.35f) * Mathf.Min(1f, radius / 4f);
                    scratch[i] = basePoints[i] + arcSide[a] * offset + Vector3.up * Random.Range(0f, 0.15f);
                }
                arcs[a].SetPositions(scratch);
            }
        }

        void UpdateArcColors(float expand)
        {
            // Drawn out only as far as the discharge has expanded, fading over the arc lifetime.
            float alpha = 1f - Mathf.Clamp01(age / ArcLifetime);
            var gradient = new Gradient();
            // expand is how far the ring has grown, 0 to 1, and sets where along each line the
            // visible part ends.
            float rim = Mathf.Clamp(expand, 0.05f, 1f);
            gradient.SetKeys(
                new[] { new GradientColorKey(FxUtil.EnergyCoreColor, 0f), new GradientColorKey(FxUtil.EnergyColor, 1f) },
                new[] { new GradientAlphaKey(alpha, 0f), new GradientAlphaKey(alpha, Mathf.Max(0.01f, rim - 0.04f)), new GradientAlphaKey(0f, Mathf.Min(1f, rim + 0.01f)) });
            for (int i = 0; i < arcs.Length; i++)
            {
                arcs[i].enabled = alpha > 0f;
                arcs[i].colorGradient = gradient;
            }
        }
    }
}

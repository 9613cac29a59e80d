/*
 * Spawns short one-shot bursts of mist and sparks at a point in the world. Each burst creates a
 * temporary root object and attaches burst systems made by FxUtil.CreateBurstSystem. Each particle
 * is emitted one at a time with its own random position, velocity, lifetime and size, and the root
 * is destroyed after 1.6 s. Both methods do nothing without the mist material, and they add sparks
 * only when the energy material exists.
 */
using RiskOfRuinaMod.Modules;
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    // Soft, mostly-white mist billow with a few gold sparks.
    internal static class MistBurst
    {
        /// <summary>
        /// Radius sets both the sphere the particles spawn in and, through a floor of 0.6, the mist
        /// size: a radius of 0.2 still gives mist 0.24–0.54 across instead of 0.08–0.18. A count of
        /// zero or less emits nothing.
        /// </summary>
        internal static void Spawn(Vector3 center, float radius, int mistCount, int sparkCount)
        {
            if (!FxUtil.MistMaterial)
            {
                return;
            }

            GameObject go = new GameObject("ArbiterMistBurst");
            go.transform.position = center;

            ParticleSystem mist = FxUtil.CreateBurstSystem(go.transform, "Mist", FxUtil.MistMaterial, mistCount);
            ParticleSystem.ColorOverLifetimeModule mistColor = mist.colorOverLifetime;
            mistColor.enabled = true;
            mistColor.color = new ParticleSystem.MinMaxGradient(FxUtil.FadeGradient(Color.white, 1f, 0.2f));

            ParticleSystem.SizeOverLifetimeModule size = mist.sizeOverLifetime;
            size.enabled = true;
            // The mist grows from 0.7 to 1.7 times its start size, so the billow swells as it
            // fades.
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.7f, 1f, 1.7f));

            for (int i = 0; i < mistCount; i++)
            {
                // Each mist puff rises at 0.3–1.1 m/s, plus a random jitter of up to 0.4 m/s, so
                // the cloud lifts and spreads.
                mist.Emit(new ParticleSystem.EmitParams
                {
                    position = center + Random.insideUnitSphere * radius,
                    velocity = Vector3.up * Random.Range(0.3f, 1.1f) + Random.insideUnitSphere * 0.4f,
                    startLifetime = Random.Range(0.6f, 1.1f),
                    startSize = Random.Range(0.4f, 0.9f) * Mathf.Max(0.6f, radius),
                    rotation = Random.Range(0f, 360f),
                    startColor = FxUtil.MistColor
                }, 1);
            }

            // Sparks are optional: a count of zero or less, or no energy material, leaves only the
            // mist.
            if (sparkCount > 0 && FxUtil.EnergyMaterial)
            {
                ParticleSystem sparks = FxUtil.CreateBurstSystem(go.transform, "Sparks", FxUtil.EnergyMaterial, sparkCount);
                ParticleSystem.ColorOverLifetimeModule sparkColor = sparks.colorOverLifetime;
                sparkColor.enabled = true;
                sparkColor.color = new ParticleSystem.MinMaxGradient(FxUtil.FadeGradient(Color.white, 0.9f, 0.1f));

                for (int i = 0; i < sparkCount; i++)
                {
                    sparks.Emit(new ParticleSystem.EmitParams
                    {
                        position = center + Random.insideUnitSphere * radius,
                        velocity = Random.insideUnitSphere * 1.5f + Vector3.up * 0.8f,
                        startLifetime = Random.Range(0.25f, 0.5f),
                        startSize = Random.Range(0.05f, 0.12f),
                        startColor = FxUtil.EnergyColor
                    }, 1);
                }
            }

            // 1.6 s is longer than the longest particle life (1.1 s), so every puff finishes
            // before the root is removed.
            Object.Destroy(go, 1.6f);
        }

        // Summon burst for the arm: mist around a column of height `height` whose base
        // sits at the arm's feet, with a short shockwave along the ground.
        internal static void SpawnMaterialize(Vector3 feet, float height)
        {
            if (!FxUtil.MistMaterial)
            {
                return;
            }

            // Height is floored at 1 m, so a height of 0.5 still gives a 1 m column. Sizes and the
            // gathering radius all scale from this value.
            height = Mathf.Max(1f, height);

            GameObject go = new GameObject("ArbiterMaterialize");
            go.transform.position = feet;

            // The capacity of 32 matches the 22 gathering puffs plus the 10 shockwave puffs
            // emitted below.
            ParticleSystem mist = FxUtil.CreateBurstSystem(go.transform, "Mist", FxUtil.MistMaterial, 32);

            // Fades out as it ends and shrinks as it goes.
            ParticleSystem.ColorOverLifetimeModule mistColor = mist.colorOverLifetime;
            mistColor.enabled = true;
            mistColor.color = new ParticleSystem.MinMaxGradient(FxUtil.FadeGradient(Color.white, 1f, 0.25f));

            ParticleSystem.SizeOverLifetimeModule size = mist.sizeOverLifetime;
            size.enabled = true;
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1.1f, 1f, 0.5f));

            // A simultaneous gathering: drifts inward toward the column's axis at different heights.
            float bloomRadius = height * 0.32f;
            for (int i = 0; i < 22; i++)
            {
                float angle = Random.Range(0f, Mathf.PI * 2f);
                Vector3 flat = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                float life = Random.Range(0.45f, 0.75f);
                float distance = bloomRadius * Random.Range(0.8f, 1.25f);
                // The inward speed is set so each puff covers 90% of its distance to the axis
                // within its life. For example, with distance 1 m and life 0.5 s it moves at 1.8
                // m/s, travels 0.9 m, and ends 0.1 m from the axis.
                mist.Emit(new ParticleSystem.EmitParams
                {
                    position = feet + flat * distance + Vector3.up * (height * Random.Range(0.05f, 0.95f)),
                    velocity = -flat * (distance * 0.9f / life) + Vector3.up * Random.Range(0.1f, 0.5f),
                    startLifetime = life,
                    startSize = height * Random.Range(0.2f, 0.32f),
                    rotation = Random.Range(0f, 360f),
                    startColor = FxUtil.MistColor
                }, 1);
            }

            // A shockwave racing out along the ground as the arm pushes up.
            for (int i = 0; i < 10; i++)
            {
                float angle = Random.Range(0f, Mathf.PI * 2f);
                Vector3 flat = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                // Shockwave puffs start 20–60% of the gathering radius out and 0.15 m above the
                // feet, then move outward at 0.8–1.6 m/s.
                mist.Emit(new ParticleSystem.EmitParams
                {
                    position = feet + flat * (bloomRadius * Random.Range(0.2f, 0.6f)) + Vector3.up * 0.15f,
                    velocity = flat * Random.Range(0.8f, 1.6f),
                    startLifetime = Random.Range(0.7f, 1.1f),
                    startSize = height * Random.Range(0.22f, 0.3f),
                    rotation = Random.Range(0f, 360f),
                    startColor = FxUtil.MistColor
                }, 1);
            }

            if (FxUtil.EnergyMaterial)
            {
                ParticleSystem sparks = FxUtil.CreateBurstSystem(go.transform, "Sparks", FxUtil.EnergyMaterial, 9);
                ParticleSystem.ColorOverLifetimeModule sparkColor = sparks.colorOverLifetime;
                sparkColor.enabled = true;
                sparkColor.color = new ParticleSystem.MinMaxGradient(FxUtil.FadeGradient(Color.white, 0.9f, 0.1f));

                // A few sparks ride up the column as the arm materializes.
                for (int i = 0; i < 9; i++)
                {
                    // The random point in the circle is mapped to x and z, so sparks start in a
                    // disc 70% of the gathering radius wide and at up to 60% of the column height.
                    Vector2 ring = Random.insideUnitCircle * bloomRadius * 0.7f;
                    sparks.Emit(new ParticleSystem.EmitParams
                    {
                        position = feet + new Vector3(ring.x, height * Random.Range(0f, 0.6f), ring.y),
                        velocity = Vector3.up * Random.Range(1.2f, 2.4f),
                        startLifetime = Random.Range(0.3f, 0.55f),
                        startSize = Random.Range(0.05f, 0.1f),
                        startColor = FxUtil.EnergyColor
                    }, 1);
                }
            }

            // Every particle here lives at most 1.1 s, so the 1.6 s delay lets all of them finish.
            Object.Destroy(go, 1.6f);
        }
    }
}

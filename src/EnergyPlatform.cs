/*
 * Creates a glowing disc under a point that scales from 60% to full size and fades in, pulses
 * gently while it lives, and dissolves once asked. Create spawns the object, copies optional
 * colours from a character model and builds three children: an instanced-material fill mesh, a
 * looped rim line and a ring of rising motes. Update advances the age, re-reads the colours and
 * hands fade and pulse to Apply, which drives scale, fill alpha and rim alpha. After FadeOut,
 * Update keeps running until the motes have had time to die out, then destroys the object;
 * OnDestroy frees the per-platform material.
 */
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    // The "platform" part of Prototype Tea Set's recollection: a softly lit disc of energy
    // that unfolds under the survivor and fades away again. Pure client-side cosmetic with
    // no collider.
    internal class EnergyPlatform : MonoBehaviour
    {
        /// <summary>
        /// Shared by the rim line and the disc mesh so the rim traces the mesh outline point for
        /// point.
        /// </summary>
        const int Segments = 48;
        const float FadeInTime = 0.25f;
        const float FadeOutTime = 0.35f;

        static Mesh discMesh;

        /// <summary>
        /// A negative value means no fade-out has started; FadeOut sets it to zero and Update
        /// counts it up from there.
        /// </summary>
        float fadeOutAge = -1f;
        Material fillMaterial;
        LineRenderer rim;
        ParticleSystem motes;
        float radius;
        float age;
        CharacterModel colorSource;
        /// <summary>
        /// These defaults stay in use whenever no colour source is given or it has been destroyed.
        /// </summary>
        Color trim = FxUtil.EnergyColor;
        Color core = FxUtil.EnergyCoreColor;

        /// <summary>
        /// Returns null without creating anything when no energy material could be built, so
        /// callers must check the result. UpdateColors runs before Build so the motes start with
        /// the right colours.
        /// </summary>
        internal static EnergyPlatform Create(Vector3 center, float radius, CharacterModel colorSource = null)
        {
            if (!FxUtil.EnergyMaterial) return null;

            var go = new GameObject("ArbiterTeaPlatform");
            go.transform.position = center;

            var platform = go.AddComponent<EnergyPlatform>();
            platform.radius = radius;
            platform.colorSource = colorSource;
            platform.UpdateColors();
            platform.Build();
            return platform;
        }

        /// <summary>
        /// Runs every frame, so the platform follows live changes on the colour source. The core is
        /// the trim moved 55% of the way toward white.
        /// </summary>
        void UpdateColors()
        {
            if (!colorSource) return;
            trim = TrimColor.Of(colorSource);
            core = Color.Lerp(trim, Color.white, 0.55f);
            if (motes)
            {
                var m = motes.main;
                m.startColor = new ParticleSystem.MinMaxGradient(trim, core);
            }
        }

        // Begins the graceful dissolve exactly once; Update destroys the object when it is done.
        internal void FadeOut()
        {
            // Later calls are ignored, so the fade timer is never restarted.
            if (fadeOutAge >= 0f) return;
            fadeOutAge = 0f;
            if (motes)
            {
                var emission = motes.emission;
                // Only new emission stops; motes already in flight keep living out their
                // lifetimes.
                emission.enabled = false;
            }
        }

        void Build()
        {
            // Inner fill: the body standing on a glowing coin
            var fillObject = new GameObject("Fill");
            fillObject.transform.SetParent(transform, false);
            // The shared disc mesh has radius 1, so scaling X and Z by radius sizes it; Y stays 1
            // since the disc is flat.
            fillObject.transform.localScale = new Vector3(radius, 1f, radius);
            fillObject.AddComponent<MeshFilter>().sharedMesh = GetDiscMesh();
            var fillRenderer = fillObject.AddComponent<MeshRenderer>();
            // Instanced so each platform can fade it independently of any other live platform
            fillMaterial = new Material(FxUtil.EnergyMaterial);
            fillRenderer.sharedMaterial = fillMaterial;
            fillRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            fillRenderer.receiveShadows = false;

            // Crisp rim, as a line.
            var rimObject = new GameObject("Rim");
            rimObject.transform.SetParent(transform, false);
            rim = rimObject.AddComponent<LineRenderer>();
            rim.useWorldSpace = false;
            rim.loop = true;
            // Vertex i sits at angle i/48 of a full turn, and loop closes the last point back to
            // the first.
            rim.positionCount = Segments;
            for (int i = 0; i < Segments; i++)
            {
                float angle = i / (float)Segments * Mathf.PI * 2f;
                // Lifted 0.01 above the fill plane so the rim sits just above the disc.
                rim.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius, 0.01f, Mathf.Sin(angle) * radius));
            }
            rim.widthMultiplier = 0.06f;
            // Falls back to the energy material when the line material could not be built.
            rim.sharedMaterial = FxUtil.LineMaterial ? FxUtil.LineMaterial : FxUtil.EnergyMaterial;
            rim.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rim.receiveShadows = false;

            // Rising motes: the "recollection" sitting over it
            var motesObject = new GameObject("Motes");
            motesObject.transform.SetParent(transform, false);
            // Turns the Circle emitter shape from its local XY plane down onto the ground plane.
            motesObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f); // stretch axis is +Y

            motes = motesObject.AddComponent<ParticleSystem>();
            // A newly added particle system may already be playing, and settings such as duration
            // can only be changed while it is stopped.
            motes.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = motes.main;
            main.loop = true;
            main.playOnAwake = true;
            main.duration = 1f;
            // World simulation leaves emitted motes where they were born instead of following
            // later changes to the platform transform, such as the grow scale.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 1.1f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.1f, 0.4f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.12f);
            main.startColor = new ParticleSystem.MinMaxGradient(trim, core);
            // Negative, so gravity lifts the motes as they drift outward.
            main.gravityModifier = -0.05f;
            // At 22 per second and at most 1.1 s of life, about 24 motes live at once, well under
            // this cap.
            main.maxParticles = 60;

            var emission = motes.emission;
            emission.rateOverTime = 22f;

            var shape = motes.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = radius;
            // Spawns only from the outer 15% band of the circle, so motes rise near the rim
            // instead of across the whole disc.
            shape.radiusThickness = 0.15f;

            var color = motes.colorOverLifetime;
            color.enabled = true;
            // Multiplies the start colour: alpha goes from 0 up to 0.8 at 15% of each mote's life,
            // then back to 0.
            color.color = new ParticleSystem.MinMaxGradient(FxUtil.FadeGradient(Color.white, 0.8f, 0.15f));

            var renderer = motesObject.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = FxUtil.EnergyMaterial;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;

            motes.Play();

            // Fade 0 keeps fill and rim invisible until the first Update, so nothing flashes at
            // full brightness on the spawn frame.
            Apply(0f, 0f);
        }

        void Update()
        {
            age += Time.deltaTime;
            // Goes from 0 to 1 over the first 0.25 s; for example, at age 0.1 it is 0.4.
            float fadeIn = Mathf.Clamp01(age / FadeInTime);

            if (fadeOutAge >= 0f)
            {
                fadeOutAge += Time.deltaTime;
                // Quick dissolve; the object lingers a little longer so the motes can finish
                fadeIn *= 1f - Mathf.Clamp01(fadeOutAge / FadeOutTime);
                // The disc is gone after 0.35 s, but the object lasts 1.2 s more (1.55 s in total)
                // so that motes of up to 1.1 s can finish.
                if (fadeOutAge >= FadeOutTime + 1.2f)
                {
                    Destroy(gameObject);
                    return;
                }
            }

            // Oscillates between 0.7 and 1.0, one cycle about every 1.57 s.
            float pulse = 0.85f + 0.15f * Mathf.Sin(age * 4f);
            UpdateColors();
            Apply(fadeIn, pulse);
        }

        void Apply(float fade, float pulse)
        {
            // Grows up onto the unit, then holds still: never balloons outward afterwards
            float grow = Mathf.SmoothStep(0.6f, 1f, Mathf.Clamp01(age / FadeInTime));
            transform.localScale = new Vector3(grow, 1f, grow);

            Color fillColor = trim;
            fillColor.a = 0.45f * fade * pulse;
            // Both the tint and the main colour are written, since the material may come from
            // either the additive particle shader or the sprite fallback, and each reads a
            // different property.
            fillMaterial.SetColor("_TintColor", fillColor);
            fillMaterial.color = fillColor;

            Color rimColor = core;
            rimColor.a = 0.9f * fade * pulse;
            rim.startColor = rimColor;
            rim.endColor = rimColor;
        }

        void OnDestroy()
        {
            // Only the instanced fill material is owned here; the disc mesh and the FxUtil
            // materials are shared and are left alone.
            if (fillMaterial) Destroy(fillMaterial);
        }

        /// <summary>
        /// Builds the unit triangle fan once and caches it in a static field for every platform.
        /// Vertex 0 is the centre, vertices 1 to 48 lie on the unit circle, and UVs map that circle
        /// onto the 0 to 1 texture square.
        /// </summary>
        static Mesh GetDiscMesh()
        {
            if (discMesh) return discMesh;

            var vertices = new Vector3[Segments + 1];
            var uvs = new Vector2[Segments + 1];
            vertices[0] = Vector3.zero;
            uvs[0] = new Vector2(0.5f, 0.5f);
            for (int i = 0; i < Segments; i++)
            {
                float angle = i / (float)Segments * Mathf.PI * 2f;
                var point = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                vertices[i + 1] = new Vector3(point.x, 0f, point.y);
                uvs[i + 1] = new Vector2(0.5f, 0.5f) + point * 0.5f;
            }

            var triangles = new int[Segments * 6];
            for (int i = 0; i < Segments; i++)
            {
                int a = i + 1;
                // Wraps the last wedge back to the first rim vertex: for i = 47, a = 48 and b = 1.
                int b = (i + 1) % Segments + 1;
                // Each wedge is written in both windings, so the disc shows from above and below
                // whatever the culling mode.
                triangles[i * 6] = 0;
                triangles[i * 6 + 1] = b;
                triangles[i * 6 + 2] = a;
                triangles[i * 6 + 3] = 0;
                triangles[i * 6 + 4] = a;
                triangles[i * 6 + 5] = b;
            }

            discMesh = new Mesh { name = "ArbiterTeaPlatformDisc", vertices = vertices, uv = uvs, triangles = triangles };
            discMesh.RecalculateNormals();
            discMesh.RecalculateBounds();
            return discMesh;
        }
    }
}

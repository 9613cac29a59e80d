/*
 * Builds and caches the shaders, the generated soft texture and the four materials that the
 * effects share, each created lazily on first access and held in static fields. Every material
 * getter returns null if no usable shader was found, and the effect factories check for this
 * before building anything. Three helpers round this out: one drops points onto world geometry,
 * one makes a stopped particle system that only emits through Emit calls, and one builds a
 * rise-then-fade alpha gradient. The materials are shared: a component that needs its own colour
 * clones one, as EnergyPlatform does, and must not change or destroy the shared instance.
 */
using UnityEngine;

namespace ArbiterRework
{
    // Visual primitives shared by the skills and the tea set stages. These recreate the *feel*
    // of the original game's particle/beam effects (amber energy, black mist) from simple,
    // individually-constructed GameObjects — no prefab cloning, so nothing can inherit an
    // effect or behaviour that was never asked for.
    internal static class FxUtil
    {
        static Shader alphaShader;    // premultiplied alpha (black mist)
        static Shader additiveShader; // additive (bright energy)
        static Texture2D softTexture;
        static Material mistMaterial;
        static Material energyMaterial;
        static Material lineMaterial;
        static Material solidLineMaterial;

        internal static readonly Color EnergyColor = new Color(1f, 0.86f, 0.35f, 1f);
        internal static readonly Color EnergyCoreColor = new Color(1f, 0.97f, 0.85f, 1f);
        internal static readonly Color MistColor = new Color(0.04f, 0.03f, 0.06f, 0.6f);

        internal static Shader AlphaShader
        {
            get
            {
                // Shader.Find returns null for a missing shader, so a failed lookup is retried on
                // every access instead of being cached.
                if (!alphaShader) alphaShader = Shader.Find("Sprites/Default") ?? Shader.Find("UI/Default");
                return alphaShader;
            }
        }

        internal static Shader AdditiveShader
        {
            get
            {
                // The chain ends at the alpha shader, so on a platform without particle shaders,
                // energy effects still render, only without additive blending.
                if (!additiveShader)
                    additiveShader = Shader.Find("Legacy Shaders/Particles/Additive")
                                     ?? Shader.Find("Mobile/Particles/Additive")
                                     ?? AlphaShader;
                return additiveShader;
            }
        }

        // A round, quadratically-falling-off sprite generated in code
        internal static Texture2D SoftTexture
        {
            get
            {
                if (!softTexture)
                {
                    const int size = 64;
                    // The true argument asks for mipmaps, so the texture stays soft when it is
                    // drawn small.
                    softTexture = new Texture2D(size, size, TextureFormat.RGBA32, true);
                    var pixels = new Color[size * size];
                    for (int y = 0; y < size; y++)
                    {
                        for (int x = 0; x < size; x++)
                        {
                            // Maps each pixel centre into the range -1 to 1 across the texture, so
                            // d is the distance from the centre in units of the texture's
                            // half-width.
                            float dx = (x + 0.5f) / size * 2f - 1f;
                            float dy = (y + 0.5f) / size * 2f - 1f;
                            float d = Mathf.Clamp01(Mathf.Sqrt(dx * dx + dy * dy));
                            // Alpha falls off as (1 - d)²: about 0.96 at the centre, 0.25 halfway
                            // out, and 0 at the edge and in the corners, where d is clamped to 1.
                            float a = Mathf.Pow(1f - d, 2f);
                            pixels[y * size + x] = new Color(1f, 1f, 1f, a);
                        }
                    }
                    softTexture.SetPixels(pixels);
                    softTexture.wrapMode = TextureWrapMode.Clamp;
                    // Uploads the texture with its mipmaps and drops the CPU copy, so the pixels
                    // cannot be read or rewritten afterwards.
                    softTexture.Apply(true, true);
                    softTexture.name = "texArbiterSoftParticle";
                }
                return softTexture;
            }
        }

        internal static Material MistMaterial
        {
            get
            {
                if (!mistMaterial && AlphaShader)
                {
                    // Queue 3000 is the transparent queue, so the material draws after opaque
                    // geometry.
                    mistMaterial = new Material(AlphaShader) { name = "matArbiterMist", mainTexture = SoftTexture, renderQueue = 3000 };
                }
                return mistMaterial;
            }
        }

        internal static Material EnergyMaterial
        {
            get
            {
                if (!energyMaterial && AdditiveShader)
                {
                    energyMaterial = new Material(AdditiveShader) { name = "matArbiterEnergy", mainTexture = SoftTexture, renderQueue = 3000 };
                    // Mid-grey with half alpha is the neutral tint for the legacy particle
                    // shaders; the sprite fallback has no such property, so the call is skipped
                    // there.
                    if (energyMaterial.HasProperty("_TintColor")) energyMaterial.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
                }
                return energyMaterial;
            }
        }

        // For solid, readable lines (stasis grid) that must not glare with additive bloom
        internal static Material SolidLineMaterial
        {
            get
            {
                if (!solidLineMaterial && AlphaShader)
                    solidLineMaterial = new Material(AlphaShader) { name = "matArbiterSolidLine", renderQueue = 3000 };
                return solidLineMaterial;
            }
        }

        // For bright lines that must *stand out* against the ground: additive, with a half-tint.
        internal static Material LineMaterial
        {
            get
            {
                if (!lineMaterial && AdditiveShader)
                {
                    lineMaterial = new Material(AdditiveShader) { name = "matArbiterArc", renderQueue = 3000 };
                    if (lineMaterial.HasProperty("_TintColor")) lineMaterial.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
                }
                return lineMaterial;
            }
        }

        // Drops a point onto the world geometry below it, so visuals read as sitting *on* the ground.
        internal static Vector3 Ground(Vector3 point, float fallbackY)
        {
            // Casts from 2.5 above the point over 6 units down, so ground between 2.5 above and
            // 3.5 below it is found. For example, with a point at y = 10, a hit anywhere from y =
            // 12.5 down to y = 6.5 counts; otherwise the point keeps its X and Z at fallbackY.
            var origin = new Vector3(point.x, point.y + 2.5f, point.z);
            if (Physics.Raycast(origin, Vector3.down, out var hit, 6f, RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return hit.point;
            return new Vector3(point.x, fallbackY, point.z);
        }

        // One-shot burst emitter: emit-only, no looping
        internal static ParticleSystem CreateBurstSystem(Transform parent, string name, Material material, int maxParticles)
        {
            var host = new GameObject(name);
            host.transform.SetParent(parent, false);

            var ps = host.AddComponent<ParticleSystem>();
            // Stopped first because duration and other main settings cannot be changed while the
            // new system is playing.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = false;
            main.playOnAwake = false;
            main.duration = 2f;
            // World space keeps emitted particles in place if the parent moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = maxParticles;
            // Speed and gravity are zero so that particles move only as the EmitParams passed by
            // callers say.
            main.startSpeed = 0f;
            main.gravityModifier = 0f;

            var emission = ps.emission;
            emission.enabled = false; // callers use Emit()

            var shape = ps.shape;
            // Disabled because callers place each particle themselves.
            shape.enabled = false;

            var renderer = host.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = material;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;

            return ps;
        }

        // Fades in to peakAlpha at peakTime, then back out to nothing by the end of the particle's life.
        internal static Gradient FadeGradient(Color color, float peakAlpha, float peakTime)
        {
            var gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(color, 0f), new GradientColorKey(color, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(peakAlpha, peakTime), new GradientAlphaKey(0f, 1f) });
            return gradient;
        }
    }
}

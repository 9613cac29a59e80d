/*
 * Builds, once and lazily, a 1024x1024 byte grid recording which mesh piece owns each point of her
 * texture's UV space, so skin code can ask whether a UV lies on the cape (piece 4). Build
 * rasterises every triangle into the grid with barycentric edge tests. It then grows covered cells
 * into empty neighbours over three passes to close gaps. BarrierGlow, in the same file, scales
 * each base renderer's emission power every frame by the current barrier fraction through a
 * MaterialPropertyBlock. It eases toward that target and adds a small sine pulse.
 */
using UnityEngine;

namespace ArbiterRework
{
    // The character shares one UV map across the whole mesh, so a
    // texture-region split cannot tell the mesh pieces apart. Rasterising each
    // vertex's source mesh piece onto a 1024 UV grid can, which is what this
    // is for.
    internal class UvPieceMask
    {
        /// <summary>
        /// A cell holding 0 counts as uncovered, and Dilate only fills such cells.
        /// </summary>
        internal const byte None = 0;

        private static UvPieceMask arbiter;
        /// <summary>
        /// This is set before building, so Build runs at most once even when it returns null. The
        /// failure is logged once, and later calls return null cheaply.
        /// </summary>
        private static bool arbiterTried;

        internal static UvPieceMask Arbiter
        {
            get
            {
                if (!arbiterTried)
                {
                    arbiterTried = true;
                    arbiter = Build(CoatReweight.reriggedMesh, CoatReweight.Pieces, 1024);

                    if (arbiter == null)
                    {
                        ReworkPlugin.Log("Couldn't map her mesh pieces onto her texture, so skins can't colour the cape separately.");
                    }
                }

                return arbiter;
            }
        }

        internal static bool IsCape(float u, float v)
        {
            // Returns false for every UV when the mask could not be built.
            return Arbiter != null && Arbiter.At(u, v) == CoatReweight.CoatPiece;
        }

        private readonly byte[] pieces;
        private readonly int size;

        private UvPieceMask(int size)
        {
            this.size = size;
            pieces = new byte[size * size];
        }

        /// <summary>
        /// UVs wrap into the unit square before indexing. At size 1024, u = 1.25 becomes 0.25, so x
        /// = 256; u = 1.0 wraps to 0, so x = 0. The clamp covers float rounding at the top edge.
        /// </summary>
        internal int At(float u, float v)
        {
            var x = Mathf.Clamp((int)(Frac(u) * size), 0, size - 1);
            var y = Mathf.Clamp((int)(Frac(v) * size), 0, size - 1);
            return pieces[y * size + x];
        }

        /// <summary>
        /// For negative input, -0.25 gives 0.75, so tiles repeat in both directions.
        /// </summary>
        private static float Frac(float f)
        {
            return f - Mathf.Floor(f);
        }

        /// <summary>
        /// vertexPieces must hold one piece index per mesh vertex. Returns null for a missing mesh,
        /// missing pieces, or a length mismatch with the UVs.
        /// </summary>
        internal static UvPieceMask Build(Mesh mesh, int[] vertexPieces, int size)
        {
            if (!mesh || vertexPieces == null)
            {
                return null;
            }

            var uvs = mesh.uv;
            var triangles = mesh.triangles;

            if (uvs == null || uvs.Length != vertexPieces.Length)
            {
                return null;
            }

            var mask = new UvPieceMask(size);

            // The loop condition drops an incomplete trailing triangle. Each triangle is filled
            // with its first vertex's piece.
            for (var t = 0; t + 2 < triangles.Length; t += 3)
            {
                var i0 = triangles[t];
                var i1 = triangles[t + 1];
                var i2 = triangles[t + 2];

                mask.Fill(uvs[i0], uvs[i1], uvs[i2], (byte)vertexPieces[i0]);
            }

            // UVs clamp at the seam, so bleed a few texels past the triangle
            // edge to close the gaps the rasteriser leaves.
            for (var pass = 0; pass < 3; pass++)
            {
                // Each pass grows coverage by one texel, so gaps up to three texels wide close.
                mask.Dilate();
            }

            return mask;
        }

        private void Fill(Vector2 a, Vector2 b, Vector2 c, byte piece)
        {
            // The triangle is shifted by the tile of its first vertex, so a triangle lying in UV
            // [1,2) lands on the grid. The bounds are then clamped to the grid, which trims any
            // part that sticks out.
            var offset = new Vector2(Mathf.Floor(a.x), Mathf.Floor(a.y));
            a = (a - offset) * size;
            b = (b - offset) * size;
            c = (c - offset) * size;

            var minX = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.x, Mathf.Min(b.x, c.x))));
            var maxX = Mathf.Min(size - 1, Mathf.CeilToInt(Mathf.Max(a.x, Mathf.Max(b.x, c.x))));
            var minY = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.y, Mathf.Min(b.y, c.y))));
            var maxY = Mathf.Min(size - 1, Mathf.CeilToInt(Mathf.Max(a.y, Mathf.Max(b.y, c.y))));

            // This is twice the signed area. Dividing by it makes the weights positive inside the
            // triangle for either winding, and near-zero areas are skipped to avoid dividing by
            // almost nothing.
            var area = Edge(a, b, c);

            if (Mathf.Abs(area) < 1e-6f)
            {
                return;
            }

            for (var y = minY; y <= maxY; y++)
            {
                for (var x = minX; x <= maxX; x++)
                {
                    var p = new Vector2(x + 0.5f, y + 0.5f);
                    var w0 = Edge(b, c, p) / area;
                    var w1 = Edge(c, a, p) / area;
                    var w2 = Edge(a, b, p) / area;

                    // The small negative tolerance also claims texels whose centres sit just
                    // outside an edge. Where triangles overlap, the later one overwrites.
                    if (w0 >= -0.01f && w1 >= -0.01f && w2 >= -0.01f)
                    {
                        pieces[y * size + x] = piece;
                    }
                }
            }
        }

        /// <summary>
        /// This is the z of the 2D cross product (b - a) x (p - a), positive when p is to the left
        /// of a to b.
        /// </summary>
        private static float Edge(Vector2 a, Vector2 b, Vector2 p)
        {
            return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
        }

        private void Dilate()
        {
            // Reading from a snapshot stops cells filled in this pass from spreading further in
            // the same pass.
            var source = (byte[])pieces.Clone();

            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    if (source[y * size + x] != None)
                    {
                        continue;
                    }

                    // Neighbours are checked left, right, below and then above; the first
                    // non-empty one wins.
                    byte neighbour = None;

                    if (x > 0)
                    {
                        neighbour = source[y * size + x - 1];
                    }

                    if (neighbour == None && x < size - 1)
                    {
                        neighbour = source[y * size + x + 1];
                    }

                    if (neighbour == None && y > 0)
                    {
                        neighbour = source[(y - 1) * size + x];
                    }

                    if (neighbour == None && y < size - 1)
                    {
                        neighbour = source[(y + 1) * size + x];
                    }

                    pieces[y * size + x] = neighbour;
                }
            }
        }
    }

    /// <summary>
    /// Runs on the body. It needs a HealthComponent and a CharacterModel; without them LateUpdate
    /// does nothing.
    /// </summary>
    public class BarrierGlow : MonoBehaviour
    {
        private RoR2.HealthComponent health;
        private RoR2.CharacterModel model;
        private MaterialPropertyBlock block;
        private float boost;
        private bool applied;

        private static readonly int EmPower = Shader.PropertyToID("_EmPower");

        private const float MaxBoost = 4.5f;
        private const float MasteryExtraBoost = 2f;
        private const float PulseStrength = 0.12f;
        private const float Responsiveness = 6f;

        private void Start()
        {
            health = GetComponent<RoR2.HealthComponent>();

            var body = GetComponent<RoR2.CharacterBody>();
            var modelTransform = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            model = modelTransform ? modelTransform.GetComponent<RoR2.CharacterModel>() : null;

            block = new MaterialPropertyBlock();
        }

        private void LateUpdate()
        {
            if (!health || !model)
            {
                return;
            }

            // This is the barrier fraction from 0 to 1. A fullBarrier of 0 gives 0 rather than a
            // division by zero.
            var target = health.fullBarrier > 0f
                ? Mathf.Clamp01(health.barrier / health.fullBarrier)
                : 0f;

            if (!health.alive)
            {
                target = 0f;
            }

            // Ease at a fixed rate per second rather than a per-frame fraction,
            // so the swell does not snap when framerate changes.
            var response = Mathf.Sqrt(target);
            // The square root lifts small barriers. At 25% barrier the target is 0.5, which is
            // reached from zero in about 0.08 seconds at 6 units per second.
            boost = Mathf.MoveTowards(boost, response, Responsiveness * Time.deltaTime);

            // Nothing is written while idle. The applied flag lets one last frame write
            // near-original values after the glow fades.
            if (boost <= 0.001f && !applied)
            {
                return;
            }

            // A slow sine hum. Rounded rather than square, and fast enough
            // that a placid swell does not read as a heartbeat.
            var pulse = 1f + PulseStrength * boost * Mathf.Sin(Time.time * 3f);

            // The pulse swings ±12% at full boost and scales down with boost. Its period is 2π/3,
            // about 2.1 seconds.
            var renderers = model.baseRendererInfos;

            for (var i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i].renderer;
                var mat = renderer ? renderer.sharedMaterial : null;

                if (!mat || !mat.HasProperty(EmPower))
                {
                    continue;
                }

                // The base value is read from the shared material each frame, so the override
                // multiplies a constant and never compounds.
                var original = mat.GetFloat(EmPower);

                // Materials whose names contain "Mastery" peak at 9x instead of 4.5x. At boost 0.5
                // and pulse 1, a normal material gets 1 + 3.5 × 0.5 = 2.75 times its base value.
                var maxBoost = mat.name.Contains("Mastery")
                    ? MaxBoost * MasteryExtraBoost
                    : MaxBoost;

                // Reading the block first keeps any other per-renderer overrides already set on
                // it.
                renderer.GetPropertyBlock(block);
                block.SetFloat(EmPower, original * (1f + (maxBoost - 1f) * boost) * pulse);
                renderer.SetPropertyBlock(block);
            }

            // This records whether an override is in effect, so the idle check above knows when a
            // final reset frame is still needed.
            applied = boost > 0.001f;
        }
    }
}

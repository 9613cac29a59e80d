// Stand-in for Unity's physics queries: ray, sphere-cast and overlap tests against box, sphere and capsule
// colliders on layers (axis aligned, from each object's world position and scale). Nothing is simulated;
// Rigidbody only keeps its settings.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Answers Unity-style physics queries without simulating anything. Each enabled, active
    /// collider on the layer mask, filtered for triggers, becomes a world-space axis-aligned box
    /// grown by a radius through GetShape. SphereCast runs a slab test against that shape and
    /// OverlapSphere a closest-point test; Raycast is SphereCast with zero radius. The networking
    /// types report this process as server, client and authority.
    /// </summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        /// <summary>
        /// Unity gives the transform of the hit Rigidbody when the collider has one; this stub
        /// always gives the collider's own transform.
        /// </summary>
        public Transform transform => collider ? collider.transform : null;
    }

    /// <summary>
    /// Holds settings only: unlike Unity's Rigidbody, nothing in this class applies gravity or
    /// velocity.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool useGravity = true;
        public bool isKinematic;
        public float mass = 1f;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public Bounds bounds
        {
            get
            {
                GetShape(out Vector3 center, out Vector3 half, out float radius);
                return new Bounds(center, (half + Vector3.one * radius) * 2f);
            }
        }

        /// <summary>A box of half size `half` grown by `radius` around `center`, in world space.</summary>
        internal abstract void GetShape(out Vector3 center, out Vector3 half, out float radius);

        internal static Vector3 AbsScale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The box stays axis aligned, since rotation moves the centre but not the extents, whereas
        /// Unity's box collider turns with its transform.
        /// </summary>
        internal override void GetShape(out Vector3 c, out Vector3 half, out float radius)
        {
            c = transform.TransformPoint(center);
            half = Vector3.Scale(size, AbsScale(transform)) * 0.5f;
            radius = 0f;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override void GetShape(out Vector3 c, out Vector3 half, out float r)
        {
            Vector3 s = AbsScale(transform);
            c = transform.TransformPoint(center);
            half = Vector3.zero;
            r = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
        }
    }

    /// <summary>Upright: a vertical segment grown by the radius.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        /// <summary>
        /// Always upright along Y; Unity's capsule also has a direction setting for the X or Z
        /// axis, which this stub lacks.
        /// </summary>
        internal override void GetShape(out Vector3 c, out Vector3 half, out float r)
        {
            Vector3 s = AbsScale(transform);
            c = transform.TransformPoint(center);
            r = radius * Mathf.Max(s.x, s.z);
            half = new Vector3(0f, Mathf.Max(0f, height * s.y * 0.5f - r), 0f);
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers = true;

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            foreach (Component c in EngineLoop.AllComponents())
            {
                if (!(c is Collider col) || !col.enabled || !col.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << col.gameObject.layer)) == 0) continue;
                if (col.isTrigger && (q == QueryTriggerInteraction.Ignore || q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers)) continue;
                yield return col;
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(origin, 0f, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// Casts against each collider's box grown by both radii (slab test). A collider that already
        /// holds the start point is not hit, as in Unity.
        /// </summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider col in Candidates(layerMask, queryTriggerInteraction))
            {
                col.GetShape(out Vector3 center, out Vector3 half, out float r);
                Vector3 ext = half + Vector3.one * (r + radius);
                Vector3 min = center - ext, max = center + ext;
                float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
                int axis = -1;
                bool miss = false;
                for (int i = 0; i < 3; i++)
                {
                    if (Mathf.Abs(dir[i]) < 1e-8f)
                    {
                        if (origin[i] < min[i] || origin[i] > max[i]) { miss = true; break; }
                        continue;
                    }
                    float t1 = (min[i] - origin[i]) / dir[i], t2 = (max[i] - origin[i]) / dir[i];
                    if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                    if (t1 > tNear) { tNear = t1; axis = i; }
                    tFar = Mathf.Min(tFar, t2);
                }
                if (miss || axis < 0 || tNear > tFar || tNear < 0f || tNear > best) continue;
                best = tNear;
                found = true;
                Vector3 normal = Vector3.zero;
                normal[axis] = -Mathf.Sign(dir[axis]);
                hitInfo = new RaycastHit
                {
                    point = origin + dir * tNear - normal * radius,
                    normal = normal,
                    distance = tNear,
                    collider = col
                };
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<Collider>();
            foreach (Collider col in Candidates(layerMask, queryTriggerInteraction))
            {
                col.GetShape(out Vector3 center, out Vector3 half, out float r);
                Vector3 closest = Vector3.Max(center - half, Vector3.Min(center + half, position));
                if ((closest - position).sqrMagnitude <= (radius + r) * (radius + r)) hits.Add(col);
            }
            return hits.ToArray();
        }
    }
}

namespace UnityEngine.Networking
{
    // Stand-in for Unity's networking layer: this process is the server and every body's authority.
    public static class NetworkServer
    {
        /// <summary>
        /// Fixed true here; in Unity these report true only while a server or client is running.
        /// </summary>
        public static bool active => true;
    }

    public static class NetworkClient
    {
        public static bool active => true;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => true;
        public bool hasAuthority => true;
        public bool isLocalPlayer => true;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public bool hasAuthority => true;
        public bool isServer => true;
    }

    public class NetworkWriter
    {
        private readonly System.IO.MemoryStream stream = new System.IO.MemoryStream();
        private readonly System.IO.BinaryWriter writer;

        public NetworkWriter() { writer = new System.IO.BinaryWriter(stream); }

        public void Write(int value) => writer.Write(value);
        public void Write(uint value) => writer.Write(value);
        public void Write(float value) => writer.Write(value);
        public void Write(bool value) => writer.Write(value);
        public void Write(string value) => writer.Write(value ?? "");
        public void Write(Vector3 value) { writer.Write(value.x); writer.Write(value.y); writer.Write(value.z); }
        public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }
    }

    public class NetworkReader
    {
        private readonly System.IO.BinaryReader reader;

        public NetworkReader(byte[] buffer) { reader = new System.IO.BinaryReader(new System.IO.MemoryStream(buffer)); }

        public int ReadInt32() => reader.ReadInt32();
        public uint ReadUInt32() => reader.ReadUInt32();
        public float ReadSingle() => reader.ReadSingle();
        public bool ReadBoolean() => reader.ReadBoolean();
        public string ReadString() => reader.ReadString();
        public Vector3 ReadVector3() => new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }
}

// Stand-in for Unity's Mesh: vertices, normals, UVs, triangles per submesh and bone weights, with normal
// and bounds recalculation; plus BoneWeight.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector3[] normalArray = new Vector3[0];
        private Vector2[] uvArray = new Vector2[0];
        private BoneWeight[] weightArray = new BoneWeight[0];
        private List<int[]> submeshes = new List<int[]> { new int[0] };

        /// <summary>
        /// The setter is private in this stub, so bounds change only through RecalculateBounds or
        /// the triangle setters; Unity's Mesh.bounds can also be assigned directly.
        /// </summary>
        public Bounds bounds { get; private set; }

        public int vertexCount => vertexArray.Length;

        // Like Unity, the getters hand out copies and the setters keep copies.
        public Vector3[] vertices { get => Copy(vertexArray); set => vertexArray = Copy(value); }
        /// <summary>
        /// Read-only in this stub: normals come only from RecalculateNormals, whereas Unity's
        /// Mesh.normals can also be assigned.
        /// </summary>
        public Vector3[] normals => Copy(normalArray);
        public Vector2[] uv { get => Copy(uvArray); set => uvArray = Copy(value); }
        public BoneWeight[] boneWeights { get => Copy(weightArray); set => weightArray = Copy(value); }

        /// <summary>All submeshes' triangles in order; setting it leaves a single submesh.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] s in submeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                if (!Valid(value)) return;
                submeshes = new List<int[]> { Copy(value) };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get => submeshes.Count;
            set
            {
                while (submeshes.Count > Math.Max(0, value)) submeshes.RemoveAt(submeshes.Count - 1);
                while (submeshes.Count < value) submeshes.Add(new int[0]);
            }
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= submeshes.Count) throw new IndexOutOfRangeException("Specified sub mesh is out of range.");
            return Copy(submeshes[submesh]);
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            if (submesh < 0 || submesh >= submeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            if (!Valid(triangles)) return;
            submeshes[submesh] = Copy(triangles);
            if (calculateBounds) RecalculateBounds();
        }

        private bool Valid(int[] indices)
        {
            if (indices == null || indices.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of indices must be a multiple of 3.");
                return false;
            }
            foreach (int i in indices)
                if (i < 0 || i >= vertexArray.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices reference out of bounds vertices.");
                    return false;
                }
            return true;
        }

        /// <summary>Area-weighted face normals summed per vertex.</summary>
        public void RecalculateNormals()
        {
            var sum = new Vector3[vertexArray.Length];
            foreach (int[] s in submeshes)
                for (int t = 0; t + 2 < s.Length; t += 3)
                {
                    Vector3 a = vertexArray[s[t]], b = vertexArray[s[t + 1]], c = vertexArray[s[t + 2]];
                    Vector3 n = Vector3.Cross(b - a, c - a);
                    sum[s[t]] += n;
                    sum[s[t + 1]] += n;
                    sum[s[t + 2]] += n;
                }
            for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            normalArray = sum;
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 lo = vertexArray[0], hi = vertexArray[0];
            foreach (Vector3 v in vertexArray)
            {
                lo = Vector3.Min(lo, v);
                hi = Vector3.Max(hi, v);
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        protected override void OnCloned()
        {
            vertexArray = Copy(vertexArray);
            normalArray = Copy(normalArray);
            uvArray = Copy(uvArray);
            weightArray = Copy(weightArray);
            var copies = new List<int[]>();
            foreach (int[] s in submeshes) copies.Add(Copy(s));
            submeshes = copies;
        }

        private static T[] Copy<T>(T[] source) => source == null ? new T[0] : (T[])source.Clone();
    }
}

// Stand-in for Unity's Mesh: vertices, normals, UVs, triangles per submesh, bone weights and bind poses,
// with normal and bounds recalculation; plus BoneWeight and a minimal affine Matrix4x4.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    /// <summary>Column-vector 4x4 matrix (m[row][column]) for affine transforms such as bind poses.</summary>
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Vector3 x = rotation * new Vector3(scale.x, 0f, 0f);
            Vector3 y = rotation * new Vector3(0f, scale.y, 0f);
            Vector3 z = rotation * new Vector3(0f, 0f, scale.z);
            return new Matrix4x4
            {
                m00 = x.x, m10 = x.y, m20 = x.z,
                m01 = y.x, m11 = y.y, m21 = y.z,
                m02 = z.x, m12 = z.y, m22 = z.z,
                m03 = position.x, m13 = position.y, m23 = position.z, m33 = 1f
            };
        }

        /// <summary>Inverse of the affine part (the bottom row is taken as 0 0 0 1).</summary>
        public Matrix4x4 inverse
        {
            get
            {
                float c00 = m11 * m22 - m12 * m21, c01 = m02 * m21 - m01 * m22, c02 = m01 * m12 - m02 * m11;
                float det = m00 * c00 + m10 * c01 + m20 * c02;
                if (Mathf.Abs(det) < 1e-12f) return default;
                float k = 1f / det;
                var r = new Matrix4x4
                {
                    m00 = c00 * k, m01 = c01 * k, m02 = c02 * k,
                    m10 = (m12 * m20 - m10 * m22) * k, m11 = (m00 * m22 - m02 * m20) * k, m12 = (m02 * m10 - m00 * m12) * k,
                    m20 = (m10 * m21 - m11 * m20) * k, m21 = (m01 * m20 - m00 * m21) * k, m22 = (m00 * m11 - m01 * m10) * k,
                    m33 = 1f
                };
                Vector3 t = r.MultiplyVector(new Vector3(m03, m13, m23));
                r.m03 = -t.x;
                r.m13 = -t.y;
                r.m23 = -t.z;
                return r;
            }
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => MultiplyVector(p) + new Vector3(m03, m13, m23);

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    float sum = 0f;
                    for (int k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
                    r[i, j] = sum;
                }
            return r;
        }

        public float this[int row, int column]
        {
            get
            {
                switch (row * 4 + column)
                {
                    case 0: return m00; case 1: return m01; case 2: return m02; case 3: return m03;
                    case 4: return m10; case 5: return m11; case 6: return m12; case 7: return m13;
                    case 8: return m20; case 9: return m21; case 10: return m22; case 11: return m23;
                    case 12: return m30; case 13: return m31; case 14: return m32; default: return m33;
                }
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m03 = value; break;
                    case 4: m10 = value; break; case 5: m11 = value; break; case 6: m12 = value; break; case 7: m13 = value; break;
                    case 8: m20 = value; break; case 9: m21 = value; break; case 10: m22 = value; break; case 11: m23 = value; break;
                    case 12: m30 = value; break; case 13: m31 = value; break; case 14: m32 = value; break; default: m33 = value; break;
                }
            }
        }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector3[] normalArray = new Vector3[0];
        private Vector2[] uvArray = new Vector2[0];
        private BoneWeight[] weightArray = new BoneWeight[0];
        private Matrix4x4[] bindposeArray = new Matrix4x4[0];
        private List<int[]> submeshes = new List<int[]> { new int[0] };

        public Bounds bounds { get; set; }

        public int vertexCount => vertexArray.Length;

        // Like Unity, the getters hand out copies and the setters keep copies.
        public Vector3[] vertices { get => Copy(vertexArray); set => vertexArray = Copy(value); }
        public Vector3[] normals { get => Copy(normalArray); set => normalArray = Copy(value); }
        public Vector2[] uv { get => Copy(uvArray); set => uvArray = Copy(value); }
        public BoneWeight[] boneWeights { get => Copy(weightArray); set => weightArray = Copy(value); }
        public Matrix4x4[] bindposes { get => Copy(bindposeArray); set => bindposeArray = Copy(value); }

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
            if (submesh < 0 || submesh >= submeshes.Count) throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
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
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int i in indices)
                if (i < 0 || i >= vertexArray.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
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
            bindposeArray = Copy(bindposeArray);
            var copies = new List<int[]>();
            foreach (int[] s in submeshes) copies.Add(Copy(s));
            submeshes = copies;
        }

        private static T[] Copy<T>(T[] source) => source == null ? new T[0] : (T[])source.Clone();
    }
}

/*
 * Re-rigs An Arbiter's coat. Her mesh binds the coat (piece 4, her fourth submesh) so that it stretches
 * badly, so Apply makes three copies of the mesh whose coat vertices take other bone weights: re-rigged,
 * each takes the weights of the nearest vertex of the other pieces, so the coat follows the body under it;
 * sprint, each is bound wholly to the strongest of those bones, so it does not stretch between the legs;
 * seated, each is bound wholly to the root bone, so it stays draped on the chair. The re-rigged copy
 * then replaces the mesh on her renderer and in every skin's mesh replacements. Pieces records each
 * vertex's source mesh piece, for UvPieceMask.
 */
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    internal static class CoatReweight
    {
        /// <summary>
        /// The piece number of the coat: 1 + the index of its submesh.
        /// </summary>
        internal const int CoatPiece = 4;

        /// <summary>
        /// All four stay null when Apply finds no mesh; every caller checks for that.
        /// </summary>
        internal static Mesh reriggedMesh;
        internal static Mesh sprintMesh;
        internal static Mesh seatedMesh;
        internal static int[] Pieces;

        internal static void Apply(Transform model)
        {
            CharacterModel character = model ? model.GetComponent<CharacterModel>() : null;
            SkinnedMeshRenderer renderer = character ? character.mainSkinnedMeshRenderer : null;
            Mesh source = renderer ? renderer.sharedMesh : null;
            if (!source)
            {
                ReworkPlugin.Log("Arbiter has no skinned mesh; her coat keeps its own rig.");
                return;
            }

            // 0 is a vertex no triangle uses.
            int[] pieces = new int[source.vertexCount];
            for (int submesh = 0; submesh < source.subMeshCount; submesh++)
            {
                foreach (int vertex in source.GetTriangles(submesh))
                {
                    pieces[vertex] = submesh + 1;
                }
            }

            Vector3[] vertices = source.vertices;
            BoneWeight[] weights = source.boneWeights;
            BoneWeight[] rerigged = (BoneWeight[])weights.Clone();
            BoneWeight[] sprint = (BoneWeight[])weights.Clone();
            BoneWeight[] seated = (BoneWeight[])weights.Clone();

            for (int v = 0; v < vertices.Length && v < weights.Length; v++)
            {
                if (pieces[v] != CoatPiece)
                {
                    continue;
                }

                int nearest = NearestOtherPiece(vertices, pieces, v);
                if (nearest < 0)
                {
                    continue;
                }

                BoneWeight under = weights[nearest];
                rerigged[v] = under;
                sprint[v] = new BoneWeight { boneIndex0 = StrongestBone(under), weight0 = 1f };
                seated[v] = new BoneWeight { boneIndex0 = 0, weight0 = 1f };
            }

            reriggedMesh = Copy(source, "_Rerigged", rerigged);
            sprintMesh = Copy(source, "_Sprint", sprint);
            seatedMesh = Copy(source, "_Seated", seated);
            Pieces = pieces;

            renderer.sharedMesh = reriggedMesh;
            ModelSkinController controller = model.GetComponent<ModelSkinController>();
            if (controller && controller.skins != null)
            {
                foreach (SkinDef skin in controller.skins)
                {
                    if (!skin)
                    {
                        continue;
                    }
                    Replace(skin.meshReplacements, source);
                    if (skin.skinDefParams)
                    {
                        Replace(skin.skinDefParams.meshReplacements, source);
                    }
                }
            }
        }

        private static Mesh Copy(Mesh source, string suffix, BoneWeight[] weights)
        {
            Mesh copy = Object.Instantiate(source);
            copy.name = source.name + suffix;
            copy.boneWeights = weights;
            return copy;
        }

        private static void Replace(SkinDef.MeshReplacement[] replacements, Mesh original)
        {
            if (replacements == null)
            {
                return;
            }
            for (int i = 0; i < replacements.Length; i++)
            {
                if (replacements[i].mesh == original)
                {
                    replacements[i].mesh = reriggedMesh;
                }
            }
        }

        /// <summary>
        /// The closest vertex that belongs to another piece than the coat, or -1 when there is none.
        /// </summary>
        private static int NearestOtherPiece(Vector3[] vertices, int[] pieces, int vertex)
        {
            int best = -1;
            float bestDistance = float.PositiveInfinity;
            for (int u = 0; u < vertices.Length; u++)
            {
                if (pieces[u] == CoatPiece || pieces[u] == 0)
                {
                    continue;
                }
                float distance = (vertices[u] - vertices[vertex]).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = u;
                }
            }
            return best;
        }

        private static int StrongestBone(BoneWeight w)
        {
            int bone = w.boneIndex0;
            float weight = w.weight0;
            if (w.weight1 > weight) { bone = w.boneIndex1; weight = w.weight1; }
            if (w.weight2 > weight) { bone = w.boneIndex2; weight = w.weight2; }
            if (w.weight3 > weight) { bone = w.boneIndex3; }
            return bone;
        }
    }
}

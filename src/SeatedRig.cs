/*
 * Finds every skinned renderer under this object once in Awake, including inactive ones. Whenever
 * one of them shows the re-rigged coat mesh, it is switched to the seated mesh. Nothing happens
 * until both meshes are available.
 */
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    // Each frame, any renderer wearing the re-rigged coat mesh is switched to the
    // seated one.
    public class SeatedRig : MonoBehaviour
    {
        private SkinnedMeshRenderer[] renderers;

        private void Awake()
        {
            renderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
        }

        private void LateUpdate()
        {
            if (!CoatReweight.seatedMesh || !CoatReweight.reriggedMesh || renderers == null) return;

            for (int i = 0; i < renderers.Length; i++)
            {
                SkinnedMeshRenderer smr = renderers[i];
                if (smr && smr.sharedMesh == CoatReweight.reriggedMesh)
                    smr.sharedMesh = CoatReweight.seatedMesh;
            }
        }
    }
}

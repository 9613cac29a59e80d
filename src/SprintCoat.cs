/*
 * Must be on the object that holds the CharacterBody. The coat renderer is looked up from the
 * model each frame until it is found, then reused. It is changed only while it wears one of the
 * two coat meshes, so a renderer wearing any other mesh is left alone.
 */
using RiskOfRuinaMod.Modules.Misc;
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    // Swaps the shared re-rigged coat mesh between its normal form and its sprint form
    // as a body begins and ends sprinting, in LateUpdate.
    //
    // The coat renderer is found by mesh identity, not by index: whichever renderer
    // wears either of the coat's two forms.
    public class SprintCoat : MonoBehaviour
    {
        private CharacterBody body;
        private SkinnedMeshRenderer smr;

        private void Start() => body = GetComponent<CharacterBody>();

        // Looked up until found; once found the renderer is kept.
        private SkinnedMeshRenderer FindCoatRenderer()
        {
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            if (!model) return null;

            SkinnedMeshRenderer[] renderers = model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            // Checking both forms lets the renderer be found even when it is currently on the
            // sprint mesh.
            for (int i = 0; i < renderers.Length; i++)
                if (renderers[i].sharedMesh == CoatReweight.reriggedMesh ||
                    renderers[i].sharedMesh == CoatReweight.sprintMesh) return renderers[i];
            return null;
        }

        private void LateUpdate()
        {
            // Nothing happens until the body is present and both coat meshes are loaded.
            if (!body || !CoatReweight.reriggedMesh || !CoatReweight.sprintMesh) return;

            if (!smr)
            {
                smr = FindCoatRenderer();
                if (!smr) return;
            }

            Mesh current = smr.sharedMesh;
            // If another mesh has replaced the coat, the renderer is kept but not changed.
            if (current != CoatReweight.reriggedMesh && current != CoatReweight.sprintMesh) return;

            Mesh target = body.isSprinting ? CoatReweight.sprintMesh : CoatReweight.reriggedMesh;
            // Assigning only on a change avoids writing sharedMesh every frame.
            if (current != target) smr.sharedMesh = target;
        }
    }
}

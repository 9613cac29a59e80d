/*
 * Overrides emission on every child renderer, inactive ones included, with the shared rainbow
 * colour. A per-renderer flag records which ones were overridden, so they can be restored once
 * their material changes.
 */
using RiskOfRuinaMod.Modules;
using UnityEngine;

namespace ArbiterRework
{
    // Renderers wearing a rainbow trim material get the shared rainbow colour as their
    // emission; a renderer that stops wearing one gets its material's own emission back.
    public class RainbowGlow : MonoBehaviour
    {
        const float Intensity = 1.6f;
        static readonly int EmColor = Shader.PropertyToID("_EmColor");

        Renderer[] renderers;
        MaterialPropertyBlock block;
        /// <summary>
        /// One flag per renderer, set the first time its emission is written. It is never cleared,
        /// so a restored renderer keeps receiving its material's own emission every frame.
        /// </summary>
        bool[] touched;

        void Start()
        {
            renderers = GetComponentsInChildren<Renderer>(true);
            touched = new bool[renderers.Length];
            block = new MaterialPropertyBlock();
        }

        void LateUpdate()
        {
            if (renderers == null) return;

            // The shared colour is scaled by 1.6 so the trim glows brighter than the raw rainbow
            // value.
            Color glow = TrimColor.Rainbow * Intensity;
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer r = renderers[i];
                Material material = r ? r.sharedMaterial : null;
                if (!material) continue;

                bool rainbow = TrimColor.IsRainbow(material);
                // A renderer that was never overridden and wears no rainbow material is skipped,
                // so its property block is never written.
                if (!rainbow && !touched[i]) continue;
                if (!rainbow && !material.HasProperty(EmColor)) continue;

                touched[i] = true;
                // Reading the current block first keeps any other properties already set on the
                // renderer.
                r.GetPropertyBlock(block);
                block.SetColor(EmColor, rainbow ? glow : material.GetColor(EmColor));
                r.SetPropertyBlock(block);
            }
        }
    }
}

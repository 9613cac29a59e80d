// Stand-in for the game's character model: the renderer list with default materials that it applies each
// frame, invisibility, the overlay list (temporary overlays and the barrier shell, built through the
// On.RoR2.CharacterModel.UpdateOverlays hook chain); the child locator and the temporary overlays.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
        }

        /// <summary>The barrier shell overlay, shown while the body has barrier.</summary>
        public static Material barrierMaterial => VanillaAssets.BarrierMaterial;

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();
        public SkinnedMeshRenderer mainSkinnedMeshRenderer;

        /// <summary>While above zero every renderer is hidden.</summary>
        [NonSerialized]
        public int invisibilityCount;
        [NonSerialized]
        public Material[] currentOverlays = new Material[6];
        [NonSerialized]
        public int activeOverlayCount;
        [NonSerialized]
        internal readonly List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();

        private void Awake()
        {
            if (!body) body = GetComponentInParent<CharacterBody>();
        }

        private void LateUpdate()
        {
            temporaryOverlays.RemoveAll(o => o.Tick(Time.deltaTime));

            On.RoR2.CharacterModel.InvokeUpdateOverlays(this);

            bool show = invisibilityCount <= 0;
            foreach (RendererInfo info in baseRendererInfos)
            {
                Renderer renderer = info.renderer;
                if (!renderer) continue;
                if (info.defaultMaterial && renderer.sharedMaterial != info.defaultMaterial) renderer.sharedMaterial = info.defaultMaterial;
                if (renderer.enabled != show) renderer.enabled = show;
            }
        }

        /// <summary>The game's own overlay update: temporary overlays, then the barrier shell.</summary>
        internal void UpdateOverlaysCore()
        {
            activeOverlayCount = 0;
            Array.Clear(currentOverlays, 0, currentOverlays.Length);
            foreach (TemporaryOverlayInstance overlay in temporaryOverlays)
                AddOverlay(overlay.materialInstance);
            HealthComponent health = body ? body.healthComponent : null;
            if (health && health.barrier > 0f) AddOverlay(barrierMaterial);
        }

        private void AddOverlay(Material material)
        {
            if (material && activeOverlayCount < currentOverlays.Length) currentOverlays[activeOverlayCount++] = material;
        }
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public NameTransformPair[] transformPairs = Array.Empty<NameTransformPair>();

        public Transform FindChild(string childName) => transformPairs?.FirstOrDefault(p => p.name == childName).transform;
    }

    /// <summary>A timed overlay material; while added to a model it sits in the model's overlay list.</summary>
    public class TemporaryOverlayInstance
    {
        public float duration = 1f;
        public AnimationCurve alphaCurve;
        public bool animateShaderAlpha;
        public bool destroyComponentOnEnd;
        public Material originalMaterial;
        internal Material materialInstance;
        private float stopwatch;

        public void AddToCharacterModel(CharacterModel model)
        {
            if (!model || !originalMaterial) return;
            materialInstance = new Material(originalMaterial);
            Tick(0f);
            model.temporaryOverlays.Add(this);
        }

        /// <summary>Advances the overlay; true once its duration has run out.</summary>
        internal bool Tick(float deltaTime)
        {
            stopwatch += deltaTime;
            if (animateShaderAlpha && alphaCurve != null && materialInstance)
                materialInstance.SetFloat("_ExternalAlpha", alphaCurve.Evaluate(duration > 0f ? stopwatch / duration : 1f));
            return stopwatch >= duration;
        }
    }

    /// <summary>Overlays are ticked by the character model they are added to.</summary>
    public static class TemporaryOverlayManager
    {
        public static TemporaryOverlayInstance AddOverlay(GameObject gameObject) => new TemporaryOverlayInstance();
    }
}

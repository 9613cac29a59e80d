// Stand-in for the game's skins: skin defs (materials, mesh replacements, object activations) and the
// controller that applies one to its model. Renderers are found by their path under the skin's root
// object, so the same skin can be worn by any model with the same layout (e.g. the survivor display).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class SkinDef : ScriptableObject
    {
        [Serializable]
        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        [Serializable]
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public SkinDef[] baseSkins = Array.Empty<SkinDef>();
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public MeshReplacement[] meshReplacements = Array.Empty<MeshReplacement>();
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();
        public SkinDefParams skinDefParams;

        internal CharacterModel.RendererInfo[] EffectiveRendererInfos =>
            rendererInfos != null && rendererInfos.Length > 0 ? rendererInfos
            : skinDefParams && skinDefParams.rendererInfos != null ? skinDefParams.rendererInfos
            : Array.Empty<CharacterModel.RendererInfo>();

        internal MeshReplacement[] EffectiveMeshReplacements =>
            meshReplacements != null && meshReplacements.Length > 0 ? meshReplacements
            : skinDefParams && skinDefParams.meshReplacements != null ? skinDefParams.meshReplacements
            : Array.Empty<MeshReplacement>();

        internal GameObjectActivation[] EffectiveGameObjectActivations =>
            gameObjectActivations != null && gameObjectActivations.Length > 0 ? gameObjectActivations
            : skinDefParams && skinDefParams.gameObjectActivations != null ? skinDefParams.gameObjectActivations
            : Array.Empty<GameObjectActivation>();
    }

    public class SkinDefParams : ScriptableObject
    {
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public SkinDef.MeshReplacement[] meshReplacements = Array.Empty<SkinDef.MeshReplacement>();
        public SkinDef.GameObjectActivation[] gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();

        public static SkinDefParams FromSkinDef(SkinDef skinDef)
        {
            SkinDefParams result = CreateInstance<SkinDefParams>();
            if (!skinDef) return result;
            result.name = skinDef.name + "_Params";
            if (skinDef.rendererInfos != null) result.rendererInfos = (CharacterModel.RendererInfo[])skinDef.rendererInfos.Clone();
            if (skinDef.meshReplacements != null) result.meshReplacements = (SkinDef.MeshReplacement[])skinDef.meshReplacements.Clone();
            if (skinDef.gameObjectActivations != null) result.gameObjectActivations = (SkinDef.GameObjectActivation[])skinDef.gameObjectActivations.Clone();
            return result;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
        public CharacterModel characterModel;

        [NonSerialized]
        public int currentSkinIndex = -1;

        private void Awake()
        {
            if (!characterModel) characterModel = GetComponent<CharacterModel>();
        }

        private void Start()
        {
            CharacterModel model = characterModel ? characterModel : GetComponent<CharacterModel>();
            CharacterBody body = model && model.body ? model.body : GetComponentInParent<CharacterBody>();
            if (body && currentSkinIndex < 0) ApplySkin((int)body.skinIndex);
        }

        /// <summary>Sets the model's renderer materials, meshes and object activations from the skin.</summary>
        public void ApplySkin(int skinIndex)
        {
            if (skins == null || skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
            currentSkinIndex = skinIndex;
            Apply(skins[skinIndex], new HashSet<SkinDef>());
        }

        private void Apply(SkinDef skin, HashSet<SkinDef> done)
        {
            if (!skin || !done.Add(skin)) return;
            if (skin.baseSkins != null)
                foreach (SkinDef baseSkin in skin.baseSkins) Apply(baseSkin, done);

            Transform root = skin.rootObject ? skin.rootObject.transform : null;
            CharacterModel model = characterModel ? characterModel : GetComponent<CharacterModel>();

            CharacterModel.RendererInfo[] infos = skin.EffectiveRendererInfos;
            if (infos.Length > 0)
            {
                var mapped = new List<CharacterModel.RendererInfo>();
                foreach (CharacterModel.RendererInfo info in infos)
                {
                    Renderer renderer = Map(info.renderer, root);
                    if (!renderer) continue;
                    CharacterModel.RendererInfo copy = info;
                    copy.renderer = renderer;
                    mapped.Add(copy);
                    if (copy.defaultMaterial) renderer.sharedMaterial = copy.defaultMaterial;
                }
                if (model) model.baseRendererInfos = mapped.ToArray();
            }

            foreach (SkinDef.MeshReplacement replacement in skin.EffectiveMeshReplacements)
            {
                Renderer renderer = Map(replacement.renderer, root);
                if (renderer is SkinnedMeshRenderer skinned)
                {
                    skinned.sharedMesh = replacement.mesh;
                }
                else if (renderer)
                {
                    MeshFilter filter = renderer.GetComponent<MeshFilter>();
                    if (filter) filter.sharedMesh = replacement.mesh;
                }
            }

            foreach (SkinDef.GameObjectActivation activation in skin.EffectiveGameObjectActivations)
            {
                Transform target = MapTransform(activation.gameObject ? activation.gameObject.transform : null, root);
                if (target) target.gameObject.SetActive(activation.shouldActivate);
            }
        }

        private Renderer Map(Renderer renderer, Transform root)
        {
            if (!renderer) return null;
            Transform target = MapTransform(renderer.transform, root);
            if (!target) return null;
            if (target == renderer.transform) return renderer;
            return target.GetComponent(renderer.GetType()) as Renderer;
        }

        /// <summary>The transform at the same path under this model as the given one has under the skin's root.</summary>
        private Transform MapTransform(Transform source, Transform root)
        {
            if (!source) return null;
            if (source == transform || source.IsChildOf(transform)) return source;
            if (!root || !(source == root || source.IsChildOf(root))) return null;
            var names = new List<string>();
            for (Transform t = source; t != root; t = t.parent) names.Add(t.name);
            names.Reverse();
            return names.Count == 0 ? transform : transform.Find(string.Join("/", names));
        }
    }
}

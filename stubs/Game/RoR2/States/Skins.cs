// Stand-in for the game's skins: skin defs (materials and mesh replacements) and the controller that applies
// one to its model. Renderers are found by their path under the skin's root object, so the same skin can be
// worn by any model with the same layout (e.g. the survivor display).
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

        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public MeshReplacement[] meshReplacements = Array.Empty<MeshReplacement>();
        public SkinDefParams skinDefParams;

        internal CharacterModel.RendererInfo[] EffectiveRendererInfos =>
            rendererInfos != null && rendererInfos.Length > 0 ? rendererInfos
            : skinDefParams && skinDefParams.rendererInfos != null ? skinDefParams.rendererInfos
            : Array.Empty<CharacterModel.RendererInfo>();

        internal MeshReplacement[] EffectiveMeshReplacements =>
            meshReplacements != null && meshReplacements.Length > 0 ? meshReplacements
            : skinDefParams && skinDefParams.meshReplacements != null ? skinDefParams.meshReplacements
            : Array.Empty<MeshReplacement>();
    }

    public class SkinDefParams : ScriptableObject
    {
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public SkinDef.MeshReplacement[] meshReplacements = Array.Empty<SkinDef.MeshReplacement>();

        public static SkinDefParams FromSkinDef(SkinDef skinDef)
        {
            SkinDefParams result = CreateInstance<SkinDefParams>();
            if (!skinDef) return result;
            result.name = skinDef.name + "_Params";
            if (skinDef.rendererInfos != null) result.rendererInfos = (CharacterModel.RendererInfo[])skinDef.rendererInfos.Clone();
            if (skinDef.meshReplacements != null) result.meshReplacements = (SkinDef.MeshReplacement[])skinDef.meshReplacements.Clone();
            return result;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
        public CharacterModel characterModel;

        [NonSerialized]
        private int currentSkinIndex = -1;

        private CharacterModel Model => characterModel ? characterModel : GetComponent<CharacterModel>();

        private void Start()
        {
            CharacterBody body = Model && Model.body ? Model.body : GetComponentInParent<CharacterBody>();
            if (body && currentSkinIndex < 0) ApplySkin((int)body.skinIndex);
        }

        /// <summary>Sets the model's renderer materials and meshes from the skin.</summary>
        public void ApplySkin(int skinIndex)
        {
            // Only renderer materials and mesh replacements are applied here; the game's skins
            // also switch game objects on or off and draw on base skins, which this stub lacks.
            if (skins == null || skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
            currentSkinIndex = skinIndex;
            SkinDef skin = skins[skinIndex];
            Transform root = skin.rootObject ? skin.rootObject.transform : null;

            CharacterModel.RendererInfo[] infos = skin.EffectiveRendererInfos;
            if (infos.Length > 0)
            {
                var mapped = new List<CharacterModel.RendererInfo>();
                foreach (CharacterModel.RendererInfo info in infos)
                {
                    Renderer renderer = Map(info.renderer, root);
                    if (!renderer) continue;
                    mapped.Add(new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = info.defaultMaterial });
                    if (info.defaultMaterial) renderer.sharedMaterial = info.defaultMaterial;
                }
                if (Model) Model.baseRendererInfos = mapped.ToArray();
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
        }

        /// <summary>The renderer at the same path under this model as the given one has under the skin's root.</summary>
        private Renderer Map(Renderer renderer, Transform root)
        {
            if (!renderer) return null;
            Transform source = renderer.transform;
            if (source == transform || source.IsChildOf(transform)) return renderer;
            if (!root || !(source == root || source.IsChildOf(root))) return null;
            var names = new List<string>();
            for (Transform t = source; t != root; t = t.parent) names.Insert(0, t.name);
            Transform target = names.Count == 0 ? transform : transform.Find(string.Join("/", names));
            return target ? target.GetComponent(renderer.GetType()) as Renderer : null;
        }
    }
}

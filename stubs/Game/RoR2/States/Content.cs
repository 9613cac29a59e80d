// Stand-in for the game's content loading: content pack providers collected through ContentManager, run to
// the end of their coroutines, and the catalogs built from the packs (bodies, survivors, network sounds).
// ContentManager.LoadContent() is the stand-in entry point the host calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    // Loading completes at once here, so progress reports change nothing.
    public class LoadStaticContentAsyncArgs
    {
        public void ReportProgress(float value)
        {
        }
    }

    public class GetContentPackAsyncArgs : LoadStaticContentAsyncArgs
    {
        public readonly ContentPack output = new ContentPack();
    }

    public class FinalizeAsyncArgs : LoadStaticContentAsyncArgs
    {
    }

    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> assets = new List<T>();

        public void Add(T[] newAssets)
        {
            if (newAssets == null) return;
            foreach (T asset in newAssets)
                if (asset != null && !assets.Contains(asset)) assets.Add(asset);
        }

        internal void CopyFrom(NamedAssetCollection<T> src)
        {
            assets.Clear();
            assets.AddRange(src.assets);
        }

        public IEnumerator<T> GetEnumerator() => assets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => assets.GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();

        /// <summary>Replaces the destination's contents with the source's.</summary>
        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.CopyFrom(src.bodyPrefabs);
            dest.projectilePrefabs.CopyFrom(src.projectilePrefabs);
            dest.effectDefs.CopyFrom(src.effectDefs);
            dest.buffDefs.CopyFrom(src.buffDefs);
            dest.skillDefs.CopyFrom(src.skillDefs);
            dest.skillFamilies.CopyFrom(src.skillFamilies);
            dest.survivorDefs.CopyFrom(src.survivorDefs);
            dest.entityStateTypes.CopyFrom(src.entityStateTypes);
            dest.networkSoundEventDefs.CopyFrom(src.networkSoundEventDefs);
        }
    }
}

namespace RoR2
{
    public static class ContentManager
    {
        public static event Action<Action<IContentPackProvider>> collectContentPackProviders;

        private static readonly List<ContentPack> packs = new List<ContentPack>();

        public static IReadOnlyList<ContentPack> loadedContentPacks => packs;

        /// <summary>
        /// Stand-in entry point: the game's own pack plus every collected provider's pack (each coroutine run
        /// to its end, in order), then the catalogs are rebuilt from them.
        /// </summary>
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(p =>
            {
                if (p != null && !providers.Contains(p)) providers.Add(p);
            });

            packs.Clear();
            packs.Add(VanillaAssets.BaseContentPack);
            foreach (IContentPackProvider provider in providers)
            {
                try
                {
                    Run(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                    var args = new GetContentPackAsyncArgs();
                    Run(provider.GenerateContentPackAsync(args));
                    Run(provider.FinalizeAsync(new FinalizeAsyncArgs()));
                    if (string.IsNullOrEmpty(args.output.identifier)) args.output.identifier = provider.identifier;
                    packs.Add(args.output);
                }
                catch (Exception e)
                {
                    EngineLoop.Report("log", "[Error:RoR2] Content pack provider " + provider.identifier + " failed: " + e);
                }
            }
            BodyCatalog.SetBodyPrefabs(packs.SelectMany(p => p.bodyPrefabs));
            SurvivorCatalog.SetSurvivorDefs(packs.SelectMany(p => p.survivorDefs));
            NetworkSoundEventCatalog.SetNetworkSoundEvents(packs.SelectMany(p => p.networkSoundEventDefs).ToArray());
            int buffIndex = 0;
            foreach (BuffDef buff in packs.SelectMany(p => p.buffDefs)) buff.buffIndex = (BuffIndex)buffIndex++;
            EngineLoop.Report("info", "Content loaded: " + packs.Count + " packs");
        }

        /// <summary>
        /// Drives the coroutine to its end within this one call, depth first. Any IEnumerator it
        /// yields is run to completion before the outer one resumes, and other yielded values are
        /// ignored. This is unlike a Unity coroutine, which resumes on later frames and honours
        /// yield instructions.
        /// </summary>
        private static void Run(IEnumerator routine)
        {
            if (routine == null) return;
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) stack.Pop();
                else if (top.Current is IEnumerator nested) stack.Push(nested);
            }
        }
    }

    public class EffectDef
    {
        public GameObject prefab;

        public EffectDef(GameObject prefab)
        {
            this.prefab = prefab;
        }
    }

    public enum SurvivorIndex
    {
        None = -1
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public string displayNameToken;
        public string descriptionToken;
        public SurvivorIndex survivorIndex = SurvivorIndex.None;
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        internal static void SetBodyPrefabs(IEnumerable<GameObject> prefabs)
        {
            bodyPrefabs = prefabs.Where(p => p && p.GetComponent<CharacterBody>()).Distinct().ToArray();
            for (int i = 0; i < bodyPrefabs.Length; i++) bodyPrefabs[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
        }

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(p => p && p.name == bodyName);
    }

    public static class SurvivorCatalog
    {
        private static SurvivorDef[] survivorDefs = Array.Empty<SurvivorDef>();

        internal static void SetSurvivorDefs(IEnumerable<SurvivorDef> defs)
        {
            survivorDefs = defs.Where(d => d).Distinct().ToArray();
            for (int i = 0; i < survivorDefs.Length; i++) survivorDefs[i].survivorIndex = (SurvivorIndex)i;
        }

        public static SurvivorDef GetSurvivorDef(SurvivorIndex survivorIndex) =>
            survivorIndex >= 0 && (int)survivorIndex < survivorDefs.Length ? survivorDefs[(int)survivorIndex] : null;

        public static SurvivorIndex GetSurvivorIndexFromBodyIndex(BodyIndex bodyIndex)
        {
            if (bodyIndex == BodyIndex.None) return SurvivorIndex.None;
            foreach (SurvivorDef def in survivorDefs)
            {
                CharacterBody body = def.bodyPrefab ? def.bodyPrefab.GetComponent<CharacterBody>() : null;
                if (body && body.bodyIndex == bodyIndex) return def.survivorIndex;
            }
            return SurvivorIndex.None;
        }
    }

    public static class EntityStateCatalog
    {
        /// <summary>
        /// Only creates the state with its code defaults. The game also applies the field values
        /// configured for that state type before returning it.
        /// </summary>
        public static EntityState InstantiateState(Type stateType) =>
            stateType != null && typeof(EntityState).IsAssignableFrom(stateType) ? (EntityState)Activator.CreateInstance(stateType) : null;
    }
}

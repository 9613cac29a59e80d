// Stand-in for the game's content loading: content pack providers collected through ContentManager, run to
// the end of their coroutines, and the catalogs built from the packs (bodies, survivors, buffs, skills,
// entity states, network sounds). ContentManager.LoadContent() is the stand-in entry point the host calls.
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

    public class LoadStaticContentAsyncArgs
    {
        public float progress { get; private set; }
        public void ReportProgress(float value) => progress = Mathf.Clamp01(value);
    }

    public class GetContentPackAsyncArgs
    {
        public readonly ContentPack output = new ContentPack();
        public float progress { get; private set; }
        public void ReportProgress(float value) => progress = Mathf.Clamp01(value);
    }

    public class FinalizeAsyncArgs
    {
        public float progress { get; private set; }
        public void ReportProgress(float value) => progress = Mathf.Clamp01(value);
    }

    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> assets = new List<T>();

        public int Length => assets.Count;
        public int Count => assets.Count;
        public T this[int index] => assets[index];

        public void Add(T[] newAssets)
        {
            if (newAssets == null) return;
            foreach (T asset in newAssets)
                if (asset != null && !assets.Contains(asset)) assets.Add(asset);
        }

        public void Clear() => assets.Clear();

        public T[] ToArray() => assets.ToArray();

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
        public readonly NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<EntityStateConfiguration> entityStateConfigurations = new NamedAssetCollection<EntityStateConfiguration>();
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();

        /// <summary>Replaces the destination's contents with the source's.</summary>
        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            CopyInto(src.bodyPrefabs, dest.bodyPrefabs);
            CopyInto(src.projectilePrefabs, dest.projectilePrefabs);
            CopyInto(src.effectDefs, dest.effectDefs);
            CopyInto(src.buffDefs, dest.buffDefs);
            CopyInto(src.itemDefs, dest.itemDefs);
            CopyInto(src.skillDefs, dest.skillDefs);
            CopyInto(src.skillFamilies, dest.skillFamilies);
            CopyInto(src.survivorDefs, dest.survivorDefs);
            CopyInto(src.entityStateTypes, dest.entityStateTypes);
            CopyInto(src.entityStateConfigurations, dest.entityStateConfigurations);
            CopyInto(src.networkSoundEventDefs, dest.networkSoundEventDefs);
        }

        private static void CopyInto<T>(NamedAssetCollection<T> src, NamedAssetCollection<T> dest)
        {
            dest.Clear();
            dest.Add(src.ToArray());
        }
    }
}

namespace RoR2
{
    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);

        public static event CollectContentPackProvidersDelegate collectContentPackProviders;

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
            BuildCatalogs();
            EngineLoop.Report("info", "Content loaded: " + packs.Count + " packs");
        }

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

        private static void BuildCatalogs()
        {
            var bodies = new List<GameObject>();
            var survivors = new List<SurvivorDef>();
            var buffs = new List<BuffDef>();
            var items = new List<ItemDef>();
            var skills = new List<SkillDef>();
            var families = new List<SkillFamily>();
            var states = new List<Type>();
            var sounds = new List<NetworkSoundEventDef>();
            foreach (ContentPack pack in packs)
            {
                bodies.AddRange(pack.bodyPrefabs);
                survivors.AddRange(pack.survivorDefs);
                buffs.AddRange(pack.buffDefs);
                items.AddRange(pack.itemDefs);
                skills.AddRange(pack.skillDefs);
                families.AddRange(pack.skillFamilies);
                states.AddRange(pack.entityStateTypes);
                sounds.AddRange(pack.networkSoundEventDefs);
            }
            BodyCatalog.SetBodyPrefabs(bodies);
            SurvivorCatalog.SetSurvivorDefs(survivors);
            BuffCatalog.SetBuffDefs(buffs);
            ItemCatalog.SetItemDefs(items);
            SkillCatalog.SetSkillDefs(skills, families);
            EntityStateCatalog.SetStateTypes(states);
            NetworkSoundEventCatalog.SetNetworkSoundEvents(sounds.ToArray());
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
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public Color primaryColor = Color.white;
        public float desiredSortPosition;
        public SurvivorIndex survivorIndex = SurvivorIndex.None;
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        internal static void SetBodyPrefabs(List<GameObject> prefabs)
        {
            var list = new List<GameObject>();
            foreach (GameObject prefab in prefabs)
                if (prefab && prefab.GetComponent<CharacterBody>() && !list.Contains(prefab)) list.Add(prefab);
            bodyPrefabs = list.ToArray();
            for (int i = 0; i < bodyPrefabs.Length; i++) bodyPrefabs[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
        }

        public static GameObject GetBodyPrefab(BodyIndex bodyIndex) =>
            bodyIndex >= 0 && (int)bodyIndex < bodyPrefabs.Length ? bodyPrefabs[(int)bodyIndex] : null;

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            for (int i = 0; i < bodyPrefabs.Length; i++)
                if (bodyPrefabs[i] && bodyPrefabs[i].name == bodyName) return (BodyIndex)i;
            return BodyIndex.None;
        }

        public static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            CharacterBody body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return body ? body.bodyIndex : BodyIndex.None;
        }

        public static GameObject FindBodyPrefab(string bodyName) => GetBodyPrefab(FindBodyIndex(bodyName));
    }

    public static class SurvivorCatalog
    {
        private static SurvivorDef[] survivorDefs = Array.Empty<SurvivorDef>();

        public static IEnumerable<SurvivorDef> allSurvivorDefs => survivorDefs;

        internal static void SetSurvivorDefs(List<SurvivorDef> defs)
        {
            var list = new List<SurvivorDef>();
            foreach (SurvivorDef def in defs)
                if (def && !list.Contains(def)) list.Add(def);
            survivorDefs = list.OrderBy(d => d.desiredSortPosition).ToArray();
            for (int i = 0; i < survivorDefs.Length; i++)
            {
                survivorDefs[i].survivorIndex = (SurvivorIndex)i;
                if (string.IsNullOrEmpty(survivorDefs[i].cachedName)) survivorDefs[i].cachedName = survivorDefs[i].name;
            }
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

        /// <summary>The survivor whose body prefab is the given object, or whose body index it carries.</summary>
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body)
        {
            if (!body) return null;
            foreach (SurvivorDef def in survivorDefs)
                if (def.bodyPrefab == body) return def;
            return GetSurvivorDef(GetSurvivorIndexFromBodyIndex(BodyCatalog.FindBodyIndex(body)));
        }
    }

    public static class BuffCatalog
    {
        private static BuffDef[] buffDefs = Array.Empty<BuffDef>();

        internal static void SetBuffDefs(List<BuffDef> defs)
        {
            foreach (BuffDef def in buffDefs) if (def) def.buffIndex = BuffIndex.None;
            var list = new List<BuffDef>();
            foreach (BuffDef def in defs)
                if (def && !list.Contains(def)) list.Add(def);
            buffDefs = list.ToArray();
            for (int i = 0; i < buffDefs.Length; i++) buffDefs[i].buffIndex = (BuffIndex)i;
        }

        public static BuffDef GetBuffDef(BuffIndex buffIndex) =>
            buffIndex >= 0 && (int)buffIndex < buffDefs.Length ? buffDefs[(int)buffIndex] : null;
    }

    public static class ItemCatalog
    {
        private static ItemDef[] itemDefs = Array.Empty<ItemDef>();

        internal static void SetItemDefs(List<ItemDef> defs)
        {
            foreach (ItemDef def in itemDefs) if (def) def.itemIndex = ItemIndex.None;
            var list = new List<ItemDef>();
            foreach (ItemDef def in defs)
                if (def && !list.Contains(def)) list.Add(def);
            itemDefs = list.ToArray();
            for (int i = 0; i < itemDefs.Length; i++) itemDefs[i].itemIndex = (ItemIndex)i;
        }

        public static ItemDef GetItemDef(ItemIndex itemIndex) =>
            itemIndex >= 0 && (int)itemIndex < itemDefs.Length ? itemDefs[(int)itemIndex] : null;
    }

    public static class SkillCatalog
    {
        private static SkillDef[] skillDefs = Array.Empty<SkillDef>();
        private static SkillFamily[] skillFamilies = Array.Empty<SkillFamily>();

        internal static void SetSkillDefs(List<SkillDef> defs, List<SkillFamily> families)
        {
            var list = new List<SkillDef>();
            foreach (SkillDef def in defs)
                if (def && !list.Contains(def)) list.Add(def);
            // Defs that only appear in a family's variants are catalogued too.
            var familyList = new List<SkillFamily>();
            foreach (SkillFamily family in families)
            {
                if (!family || familyList.Contains(family)) continue;
                familyList.Add(family);
                if (family.variants == null) continue;
                foreach (SkillFamily.Variant variant in family.variants)
                    if (variant.skillDef && !list.Contains(variant.skillDef)) list.Add(variant.skillDef);
            }
            skillDefs = list.ToArray();
            skillFamilies = familyList.ToArray();
        }

        public static SkillDef GetSkillDef(int skillDefIndex) =>
            skillDefIndex >= 0 && skillDefIndex < skillDefs.Length ? skillDefs[skillDefIndex] : null;
    }

    public static class EntityStateCatalog
    {
        private static Type[] stateTypes = Array.Empty<Type>();

        internal static void SetStateTypes(List<Type> types)
        {
            var list = new List<Type>();
            foreach (Type type in types)
                if (type != null && typeof(EntityState).IsAssignableFrom(type) && !list.Contains(type)) list.Add(type);
            stateTypes = list.ToArray();
        }

        public static int GetStateIndex(Type entityStateType) => Array.IndexOf(stateTypes, entityStateType);

        public static EntityState InstantiateState(Type stateType)
        {
            if (stateType == null || !typeof(EntityState).IsAssignableFrom(stateType)) return null;
            return (EntityState)Activator.CreateInstance(stateType);
        }
    }
}

// Stand-in for R2API's language and prefab modules and its network-compatibility attribute: tokens and
// overlays go into the game's language table; prefab clones are built under an inactive holder so they
// never run.
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value) => RoR2.Language.SetToken(key, value);

        public static void AddOverlay(string key, string value) => RoR2.Language.AddOverlay(key, value);
    }

    public static class PrefabAPI
    {
        private static GameObject holder;

        /// <summary>A copy of the object that lives under an inactive holder: a new prefab, not a live object.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            if (!holder)
            {
                holder = new GameObject("PrefabAPIHolder") { hideFlags = HideFlags.HideAndDontSave };
                holder.SetActive(false);
            }
            GameObject clone = UnityEngine.Object.Instantiate(g, holder.transform);
            clone.name = nameToSet;
            clone.hideFlags = HideFlags.HideAndDontSave;
            if (registerNetwork && !clone.GetComponent<NetworkIdentity>()) clone.AddComponent<NetworkIdentity>();
            return clone;
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel
    {
        NoNeedForSync,
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        DifferentModVersionsAreOk,
        EveryoneNeedSameModVersion
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public class NetworkCompatibility : Attribute
    {
        // There is no network here, so the levels asked for change nothing.
        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod,
            VersionStrictness versionStrictness = VersionStrictness.EveryoneNeedSameModVersion)
        {
        }
    }
}

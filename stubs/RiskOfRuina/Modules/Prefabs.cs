// Stand-in for the Risk of Ruina mod's prefab registry: the bodies and survivors it built, and the inactive
// holder that keeps every prefab it makes from running.
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace RiskOfRuinaMod.Modules
{
    public static class Prefabs
    {
        public static List<GameObject> bodyPrefabs = new List<GameObject>();
        public static List<SurvivorDef> survivorDefinitions = new List<SurvivorDef>();

        private static GameObject holder;

        /// <summary>The inactive, hidden parent of every prefab; nothing under it wakes up.</summary>
        internal static Transform Holder
        {
            get
            {
                if (!holder)
                {
                    holder = new GameObject("RiskOfRuinaPrefabs");
                    holder.SetActive(false);
                    holder.hideFlags = HideFlags.HideAndDontSave;
                }
                return holder.transform;
            }
        }

        /// <summary>A new empty prefab under the holder.</summary>
        internal static GameObject Create(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.transform.SetParent(Holder, false);
            return prefab;
        }

        /// <summary>A new child object at a local position.</summary>
        internal static GameObject Child(Transform parent, string name, Vector3 localPosition)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        internal static void RegisterSurvivor(GameObject body, GameObject display, string nameToken, Color color)
        {
            SurvivorDef def = ScriptableObject.CreateInstance<SurvivorDef>();
            def.name = "Arbiter";
            def.cachedName = "Arbiter";
            def.bodyPrefab = body;
            def.displayPrefab = display;
            def.displayNameToken = nameToken;
            def.descriptionToken = "COF_ARBITER_BODY_DESCRIPTION";
            def.outroFlavorToken = "COF_ARBITER_BODY_OUTRO_FLAVOR";
            def.primaryColor = color;
            def.desiredSortPosition = 100f;
            bodyPrefabs.Add(body);
            survivorDefinitions.Add(def);
        }
    }
}

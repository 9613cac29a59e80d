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

        internal static Transform Holder
        {
            get
            {
                if (!holder)
                {
                    holder = new GameObject("RiskOfRuinaPrefabs") { hideFlags = HideFlags.HideAndDontSave };
                    holder.SetActive(false);
                }
                return holder.transform;
            }
        }

        internal static GameObject Create(string name) => Child(Holder, name, Vector3.zero);

        internal static GameObject Child(Transform parent, string name, Vector3 localPosition)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        internal static void RegisterSurvivor(GameObject body, GameObject display, string nameToken)
        {
            SurvivorDef def = ScriptableObject.CreateInstance<SurvivorDef>();
            def.name = "Arbiter";
            def.bodyPrefab = body;
            def.displayPrefab = display;
            def.displayNameToken = nameToken;
            def.descriptionToken = "COF_ARBITER_BODY_DESCRIPTION";
            bodyPrefabs.Add(body);
            survivorDefinitions.Add(def);
        }
    }
}

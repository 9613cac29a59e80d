// Stand-in for the game's own asset database as LegacyResourcesAPI and Addressables serve it: a registry,
// built once on first use, of the vanilla assets the plug-in loads (Mercenary's Focused Assault state
// configurations and skill def, a few effect prefabs, a plain projectile, the barrier overlay), with values
// of this stand-in's own; plus the game's base content pack (vanilla buffs, items, states and these assets).
using System.Collections.Generic;
using EntityStates;
using HG.GeneralSerializer;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public static class LegacyResourcesAPI
    {
        /// <summary>
        /// Only the paths registered in VanillaAssets resolve here, and any other path gives null,
        /// whereas the game's loader reaches every legacy resource path it ships.
        /// </summary>
        public static T Load<T>(string path) where T : Object => VanillaAssets.Find(path) as T;
    }

    internal static class VanillaAssets
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        private static readonly GameObject holder;
        internal static readonly Material BarrierMaterial;
        internal static readonly ContentPack BaseContentPack;

        internal static Object Find(string key) => key != null && assets.TryGetValue(key, out Object asset) && asset ? asset : null;

        // Built on first use.
        static VanillaAssets()
        {
            holder = new GameObject("VanillaPrefabs") { hideFlags = HideFlags.HideAndDontSave };
            holder.SetActive(false);

            BarrierMaterial = new Material(Shader.Find("Legacy Shaders/Particles/Additive")) { name = "matBarrier" };
            BarrierMaterial.SetColor("_TintColor", new Color(1f, 0.85f, 0.3f, 0.5f));
            BarrierMaterial.hideFlags = HideFlags.HideAndDontSave;
            Register(BarrierMaterial, "Materials/matBarrier", "RoR2/Base/Common/matBarrier.mat");

            GameObject croco = Effect("CrocoDiseaseImpactEffect", 1f);
            Register(croco, "Prefabs/Effects/ImpactEffects/CrocoDiseaseImpactEffect", "RoR2/Base/Croco/CrocoDiseaseImpactEffect.prefab");
            GameObject hitEffect = Effect("OmniImpactVFXSlashMerc", 0.5f);
            Register(hitEffect, "Prefabs/Effects/OmniEffect/OmniImpactVFXSlashMerc", "RoR2/Base/Merc/OmniImpactVFXSlashMerc.prefab");
            GameObject orbEffect = Effect("MercFocusedAssaultOrbEffect", 1f);
            Register(orbEffect, "RoR2/Base/Merc/MercFocusedAssaultOrbEffect.prefab");
            GameObject delayedEffect = Effect("MercExposeConsumeEffect", 1f);
            Register(delayedEffect, "RoR2/Base/Merc/MercExposeConsumeEffect.prefab");

            GameObject projectile = PlainProjectile();
            Register(projectile, "Prefabs/Projectiles/PlainProjectile", "RoR2/Base/Common/PlainProjectile.prefab");

            NetworkSoundEventDef impactSound = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            impactSound.name = "nseMercSwordImpact";
            impactSound.eventName = "Play_merc_sword_impact";
            impactSound.akId = AkSoundEngine.GetIDFromString(impactSound.eventName);
            Register(impactSound, "RoR2/Base/Merc/nseMercSwordImpact.asset");

            EntityStateConfiguration prep = Configuration("EntityStates.Merc.FocusedAssaultPrep",
                Field("baseDuration", "0.3"),
                Field("smallHopVelocity", "5"),
                Field("enterSoundString", "Play_merc_utility_variant_buildup"));
            Register(prep, RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Merc.EntityStates_Merc_FocusedAssaultPrep_asset);

            EntityStateConfiguration dash = Configuration("EntityStates.Merc.FocusedAssaultDash",
                Field("baseDuration", "0.35"),
                Field("speedCoefficient", "9"),
                Field("speedCoefficientOnExit", "0.25"),
                Field("exitSmallHop", "6"),
                Field("beginStateSoundString", "Play_merc_utility_variant"),
                Field("endSoundString", "Play_merc_utility_variant_end"),
                Field("beginSwingSoundString", "Play_merc_sword_swing"),
                Field("impactSound", impactSound),
                Field("hitEffectPrefab", hitEffect),
                Field("delayedDamageCoefficient", "7"),
                Field("delayedProcCoefficient", "1"),
                Field("delay", "1"),
                Field("delayPerHit", "0.2"),
                Field("orbEffect", orbEffect),
                Field("delayedEffectPrefab", delayedEffect));
            Register(dash, RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Merc.EntityStates_Merc_FocusedAssaultDash_asset);

            SkillDef focusedAssault = ScriptableObject.CreateInstance<SkillDef>();
            focusedAssault.name = "MercBodyFocusedAssault";
            focusedAssault.skillName = "FocusedAssault";
            focusedAssault.skillNameToken = "MERC_UTILITY_ALT1_NAME";
            focusedAssault.skillDescriptionToken = "MERC_UTILITY_ALT1_DESCRIPTION";
            // The activation state here is Idle, so using this skill enters Idle rather than
            // Mercenary's Focused Assault states, which the game's skill def starts with its prep
            // state.
            focusedAssault.activationState = new SerializableEntityStateType(typeof(Idle));
            focusedAssault.activationStateMachineName = "Body";
            focusedAssault.baseRechargeInterval = 8f;
            focusedAssault.interruptPriority = InterruptPriority.PrioritySkill;
            // The icon is a flat single-colour 128 by 128 square made at run time, unlike the
            // game's drawn icon texture.
            focusedAssault.icon = Icon("texMercUtility2Icon", new Color(0.35f, 0.75f, 0.95f));
            Register(focusedAssault, RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Merc.MercBodyFocusedAssault_asset);

            BaseContentPack = new ContentPack { identifier = "RoR2.BaseContent" };
            BaseContentPack.buffDefs.Add(RoR2Content.Buffs.All);
            BaseContentPack.buffDefs.Add(DLC1Content.Buffs.All);
            // The base pack lists five entity state types here, whereas the game's base content
            // registers all of its states.
            BaseContentPack.entityStateTypes.Add(new[]
            {
                typeof(Idle), typeof(GenericCharacterMain), typeof(StunState), typeof(GenericCharacterDeath),
                typeof(EntityStates.Mage.JetpackOn)
            });
            BaseContentPack.skillDefs.Add(new[] { focusedAssault });
            BaseContentPack.networkSoundEventDefs.Add(new[] { impactSound });
            BaseContentPack.projectilePrefabs.Add(new[] { projectile });
            BaseContentPack.effectDefs.Add(new[]
            {
                new EffectDef(croco), new EffectDef(hitEffect), new EffectDef(orbEffect), new EffectDef(delayedEffect)
            });
        }

        private static void Register(Object asset, params string[] keys)
        {
            foreach (string key in keys) assets[key] = asset;
        }

        /// <summary>An empty object under the inactive holder, so its components never run.</summary>
        private static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.transform.SetParent(holder.transform, false);
            prefab.hideFlags = HideFlags.HideAndDontSave;
            return prefab;
        }

        /// <summary>
        /// These effect prefabs are empty objects carrying only an EffectComponent with a lifetime,
        /// with none of the particles or sounds of the game's effects.
        /// </summary>
        private static GameObject Effect(string name, float lifetime)
        {
            GameObject prefab = Prefab(name);
            prefab.AddComponent<EffectComponent>().lifetime = lifetime;
            return prefab;
        }

        private static GameObject PlainProjectile()
        {
            GameObject prefab = Prefab("PlainProjectile");
            prefab.layer = LayerIndex.projectile.intVal;
            prefab.AddComponent<TeamFilter>();
            prefab.AddComponent<ProjectileController>();
            prefab.AddComponent<ProjectileDamage>();
            ProjectileSimple simple = prefab.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = 20f;
            simple.lifetime = 5f;
            prefab.AddComponent<SphereCollider>().radius = 0.3f;
            return prefab;
        }

        private static Sprite Icon(string name, Color color)
        {
            var texture = new Texture2D(128, 128) { name = name };
            var pixels = new Color[128 * 128];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
            texture.SetPixels(pixels);
            texture.Apply();
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            return sprite;
        }

        private static SerializedField Field(string fieldName, object value) => new SerializedField
        {
            fieldName = fieldName,
            fieldValue = new SerializedValue { stringValue = value as string, objectValue = value as Object }
        };

        private static EntityStateConfiguration Configuration(string stateName, params SerializedField[] fields)
        {
            EntityStateConfiguration config = ScriptableObject.CreateInstance<EntityStateConfiguration>();
            config.name = stateName;
            config.serializedFieldsCollection = new SerializedFieldCollection { serializedFields = fields };
            return config;
        }
    }
}

/*
 * Gathers the rework's buff, network sounds, skills, entity states and projectiles into static
 * lists and serves them to the game as one content pack. CreateAssets and every CreateSkillDef
 * call add to these lists, and Initialize subscribes the provider to the content manager. When the
 * game asks, LoadStaticContentAsync snapshots each list into the pack with ToArray, so anything
 * added after that point is never registered. GenerateContentPackAsync then copies the filled pack
 * into the game's output, and FinalizeAsync has nothing left to do.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ArbiterRework
{
    internal class ReworkContent : IContentPackProvider
    {
        /// <summary>
        /// Null until CreateAssets runs. The armor hook checks it before calling HasBuff.
        /// </summary>
        internal static BuffDef teaTimeArmorBuff;
        internal static NetworkSoundEventDef mercImpactSound;
        internal static NetworkSoundEventDef shockwaveSound;

        private readonly ContentPack contentPack = new ContentPack();
        /// <summary>
        /// The pack is identified by the plugin's MODUID.
        /// </summary>
        public string identifier => ReworkPlugin.MODUID;

        // The Tea Time armor buff and the network sound events, registered with
        // the content pack so they serialize to clients too.
        internal static void CreateAssets()
        {
            teaTimeArmorBuff = ScriptableObject.CreateInstance<BuffDef>();
            teaTimeArmorBuff.name = "ArbiterTeaTimeArmor";
            teaTimeArmorBuff.buffColor = new Color(1f, 0.85f, 0.35f);
            teaTimeArmorBuff.canStack = false;
            teaTimeArmorBuff.isDebuff = false;
            // The icon is read only when the Risk of Ruina asset bundle is loaded; otherwise the
            // buff has no sprite.
            teaTimeArmorBuff.iconSprite = RiskOfRuinaMod.Modules.Asset.mainAssetBundle
                ? RiskOfRuinaMod.Modules.Asset.mainAssetBundle.LoadAsset<Sprite>("texEnduringBuff") : null;
            // With canStack false the buff is either present or absent, which suits a flat armor
            // bonus.
            buffDefs.Add(teaTimeArmorBuff);

            mercImpactSound = CreateNetworkSound(ReworkSounds.MercImpactFallback);
            shockwaveSound = CreateNetworkSound(ReworkSounds.Shockwave);
        }

        private static NetworkSoundEventDef CreateNetworkSound(string eventName)
        {
            NetworkSoundEventDef def = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            // The Wwise ID is derived from the event name, so the name must match an event in a
            // loaded bank.
            def.akId = AkSoundEngine.GetIDFromString(eventName);
            def.eventName = eventName;
            networkSoundEventDefs.Add(def);
            return def;
        }

        /// <summary>
        /// Every state type that the rework's skills or state machines can enter, handed to the
        /// content pack with the rest.
        /// </summary>
        internal static readonly List<Type> entityStates = new List<Type>
        {
            typeof(FairyComboRework),
            typeof(ShockwaveCast),
            typeof(ScepterShockwaveCast),
            typeof(TeaTime),
            typeof(ScepterTeaTime),
            typeof(FairyAssaultPrep),
            typeof(FairyAssaultDash),
            typeof(ArbiterCharacterMain)
        };

        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        internal static readonly List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();
        internal static readonly List<GameObject> projectilePrefabs = new List<GameObject>();

        /// <summary>
        /// Creates a SkillDef from a token root and adds it to skillDefs. "_NAME" and
        /// "_DESCRIPTION" are appended to the root: "COF_ARBITER_BODY_SPECIAL_TEATIME" becomes the
        /// two keys ReworkTokens defines. Every call adds a new entry, even for a token already
        /// used.
        /// </summary>
        internal static SkillDef CreateSkillDef(string token, Sprite icon, Type state, string stateMachine,
            int maxStock, float recharge, bool mustKeyPress, bool beginCooldownOnEnd,
            InterruptPriority priority, bool cancelSprinting, bool forceSprint = false,
            string[] keywords = null)
        {
            SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
            skillDef.skillName = token + "_NAME";
            skillDef.name = token + "_NAME";
            skillDef.skillNameToken = token + "_NAME";
            skillDef.skillDescriptionToken = token + "_DESCRIPTION";
            skillDef.icon = icon;
            skillDef.activationState = new SerializableEntityStateType(state);
            skillDef.activationStateMachineName = stateMachine;
            skillDef.baseMaxStock = maxStock;
            skillDef.baseRechargeInterval = recharge;
            skillDef.beginSkillCooldownOnSkillEnd = beginCooldownOnEnd;
            // Sprinting never cancels these skills. Whether activation ends sprinting is
            // controlled separately by cancelSprinting.
            skillDef.canceledFromSprinting = false;
            skillDef.forceSprintDuringState = forceSprint;
            // Assigning the skill refills it to full stock. Each use needs, consumes and recharges
            // exactly one stock.
            skillDef.fullRestockOnAssign = true;
            skillDef.interruptPriority = priority;
            skillDef.resetCooldownTimerOnUse = false;
            skillDef.isCombatSkill = true;
            skillDef.mustKeyPress = mustKeyPress;
            skillDef.cancelSprintingOnActivation = cancelSprinting;
            skillDef.rechargeStock = 1;
            skillDef.requiredStock = 1;
            skillDef.stockToConsume = 1;
            // A null keyword list becomes an empty array, never null.
            skillDef.keywordTokens = keywords ?? Array.Empty<string>();
            skillDefs.Add(skillDef);
            return skillDef;
        }

        internal void Initialize()
        {
            // Each time the content manager collects providers, this instance is handed over.
            ContentManager.collectContentPackProviders += add => add(this);
        }

        public System.Collections.IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = identifier;
            // ToArray takes the contents of each list at this moment.
            contentPack.entityStateTypes.Add(entityStates.ToArray());
            contentPack.skillDefs.Add(skillDefs.ToArray());
            contentPack.buffDefs.Add(buffDefs.ToArray());
            contentPack.networkSoundEventDefs.Add(networkSoundEventDefs.ToArray());
            contentPack.projectilePrefabs.Add(projectilePrefabs.ToArray());
            args.ReportProgress(1f);
            yield break;
        }

        public System.Collections.IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies the filled pack into the output the game reads.
            ContentPack.Copy(contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public System.Collections.IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}

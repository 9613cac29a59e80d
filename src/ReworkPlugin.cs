/*
 * BepInEx entry point for the rework. Awake finds An Arbiter's body from the Risk of Ruina mod and
 * stops if it is absent. Otherwise it loads the sound bank, creates the buff, sounds, scepter
 * prefab and language tokens, and then applies the rework to the body. It registers the content
 * pack provider and hooks stat recalculation for Tea Time's armor. Its death handler sets off a
 * Shockwave burst where a Locked enemy killed by her falls. The title-screen display is hooked
 * only when its config entry is on.
 */
using BepInEx;
using BepInEx.Configuration;
using MonoMod.RuntimeDetour;
using R2API.Utils;
using RoR2;
using RoR2.Audio;
using RoR2.Networking;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;
using RiskOfRuinaMod.Modules;

namespace ArbiterRework
{
    /// <summary>
    /// Risk of Ruina and the three R2API modules are required. The scepter mod is optional, and the
    /// two listed plugins cannot be loaded alongside this one.
    /// </summary>
    [BepInDependency("com.Moonlol.UnofficialRiskOfRuina", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.sound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(ScepterCompat.GUID, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInIncompatibility("com.Scoops.AnArbiter")]
    [BepInIncompatibility("com.CalleRel.AnArbiter")]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class ReworkPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.CalleRel.RuinaArbiterRework";
        public const string MODNAME = "ArbiterRework";
        public const string MODVERSION = "1.0.0";

        /// <summary>
        /// Null until Awake runs, so Log does nothing before then.
        /// </summary>
        internal static ReworkPlugin instance;

        internal static void Log(string message)
        {
            instance?.Logger.LogWarning(message);
        }

        private void Awake()
        {
            instance = this;

            GameObject body = ArbiterSetup.FindArbiterBody();
            if (!body)
            {
                // Her Risk of Ruina counterpart supplies the body, mesh and animations this builds
                // on. If she is disabled in its own config the rework has nothing to attach to.
                Logger.LogWarning("Risk of Ruina's An Arbiter is not loaded (is she disabled in its config?). The rework does nothing.");
                return;
            }

            ReworkSounds.LoadBank();
            // Assets are created before the content pack provider is registered further down, so
            // they are in the lists when the pack is built.
            ReworkContent.CreateAssets();
            ScepterBlessing.CreatePrefab();
            ReworkTokens.Add();

            ArbiterSetup.Apply(body);
            // The scepter variants are applied when the scepter mod is present or when a scepter
            // Shockwave skill already exists.
            if (ScepterCompat.Installed || Skills.scepterShockwaveDef)
            {
                ArbiterSetup.ApplyScepter();
            }
            if (ScepterCompat.Installed)
            {
                RegisterScepterTeaTime();
            }

            new ReworkContent().Initialize();

            On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;

            // A Locked enemy that dies bursts in a Shockwave; the server fires it.
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeathGlobal;

            ModelFixes.HookBarrierShell();
            TeaTime.HookSkillLock();

            if (Config.Bind("Title Screen", "Show An Arbiter", true,
                "Seat An Arbiter at her tea table on the title screen.").Value)
            {
                MenuDisplay.Hook();
            }
        }

        /// <summary>
        /// Kept in its own non-inlined method so the call into the optional scepter integration is
        /// only compiled when the scepter mod is installed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterScepterTeaTime()
        {
            ScepterCompat.RegisterScepterSkill(
                ArbiterSetup.scepterTeaTimeDef, "ArbiterBody", SkillSlot.Special, 1);
        }

        // Tea Time's armor, a flat +100.
        private static void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            // The original calculation runs first, so the +100 is added to the finished armor
            // value rather than overwritten by it.
            orig(self);
            if (self && ReworkContent.teaTimeArmorBuff && self.HasBuff(ReworkContent.teaTimeArmorBuff))
            {
                self.armor += Values.teaTimeArmor;
            }
        }

        private static void OnCharacterDeathGlobal(DamageReport report)
        {
            // Only the server reacts, so each death produces a single burst.
            if (!NetworkServer.active || report == null) return;
            CharacterBody victim = report.victimBody;
            CharacterBody attacker = report.attackerBody;
            // An Arbiter is recognised by her body's name token, not by a reference to her body.
            if (!victim || !attacker || attacker.baseNameToken != "COF_ARBITER_BODY_NAME") return;
            if (!Buffs.lockDebuff || !victim.HasBuff(Buffs.lockDebuff)) return;

            // The burst is centred on the victim and uses the attacker's current damage and a
            // fresh crit roll.
            ShockwaveBlast.Fire(attacker.gameObject, victim.corePosition, Values.lockKillShockwaveTier,
                false, attacker.damage, attacker.RollCrit(), 1f);
            if (ReworkContent.shockwaveSound)
            {
                // The sound is skipped if its network event was never created.
                PointSoundManager.EmitSoundServer(ReworkContent.shockwaveSound.index, victim.corePosition);
            }
        }
    }
}

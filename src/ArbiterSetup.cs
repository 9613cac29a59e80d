/*
 * Reworks the Arbiter body prefab in place. Apply rewires her skill defs and swaps the body
 * machine's main state. It also adds a "Jet" state machine and a set of per-body behaviour
 * components, patches the shared pillar and shockwave projectile prefabs, and adds extra skins.
 * ApplyScepter repeats the burst conversion on the scepter shockwave def and builds the scepter
 * Tea Time def. It reads teaTimeDef as a last icon fallback, so calling it after Apply gives that
 * fallback a value. New skills are appended to the existing skill families, so the original
 * variants stay first in each loadout row.
 */
using System.Linq;
using BepInEx;

namespace ArbiterRework
{
    internal static class ArbiterSetup
    {
        /// <summary>
        /// Joined with a suffix to form skill tokens, e.g. "COF_ARBITER_BODY_SPECIAL_TEATIME".
        /// </summary>
        internal const string Prefix = "COF_ARBITER_BODY_";

        /// <summary>
        /// Set by Apply. ApplyScepter also reads it as its last icon fallback.
        /// </summary>
        internal static RoR2.Skills.SkillDef teaTimeDef;
        /// <summary>
        /// Stays null until ApplyScepter runs.
        /// </summary>
        internal static RoR2.Skills.SkillDef scepterTeaTimeDef;

        /// <summary>
        /// The Unity truthiness check skips null or destroyed entries. The result is the first
        /// prefab named exactly "ArbiterBody", or null if there is none.
        /// </summary>
        internal static UnityEngine.GameObject FindArbiterBody()
        {
            return RiskOfRuinaMod.Modules.Prefabs.bodyPrefabs.FirstOrDefault(
                b => b && b.name == "ArbiterBody");
        }

        /// <summary>
        /// Every lookup here tolerates a missing component. A null SkillLocator turns into null
        /// slots, which FirstVariant and AddVariant handle, and root may be null when there is no
        /// ModelLocator.
        /// </summary>
        internal static void Apply(UnityEngine.GameObject body)
        {
            var skills = body.GetComponent<RoR2.SkillLocator>();
            var root = body.GetComponent<RoR2.ModelLocator>()?.modelTransform;

            // -- primary ------------------------------------------------------
            var primaryDef = FirstVariant(skills ? skills.primary : null);
            // A missing primary is only logged; the rest of the setup still runs.
            if (primaryDef)
            {
                primaryDef.activationState = new EntityStates.SerializableEntityStateType(typeof(FairyComboRework));
            }
            else
            {
                ReworkPlugin.Log("Could not find Arbiter's primary skill; the third-cast shockwave is disabled.");
            }

            // -- utility: Fairy Assault variant -----------------------------
            // Fairy Assault already targets in a region, so this is an
            // alternative rather than Fairy Flash instead.
            FairyAssaultValues.EnsureLoaded();
            // LoadFairyAssaultIcon is only reached when ReworkIcons.FairyAssault is null.
            var assaultDef = ReworkContent.CreateSkillDef(
                "COF_ARBITER_BODY_UTILITY_FAIRYASSAULT",
                ReworkIcons.FairyAssault ?? LoadFairyAssaultIcon(),
                typeof(FairyAssaultPrep),
                "Body", 1, Values.fairyAssaultCooldown,
                false, false,
                EntityStates.InterruptPriority.PrioritySkill,
                false, true,
                new[] { "KEYWORD_FAIRY" });

            // The new def is appended, so the existing utility keeps index 0 and stays the
            // default.
            AddVariant(skills ? skills.utility : null, assaultDef);

            // -- special: three-cast burst Shockwave with a barrier ---------
            var shockwaveDef = RiskOfRuinaMod.Modules.Survivors.AnArbiter.Shockwave
                ?? FirstVariant(skills ? skills.special : null);

            // The def is edited in place, so every loadout that already references it gets the
            // burst behaviour. The mod's static Shockwave def is preferred; the first special
            // variant is only used when that is null.
            if (shockwaveDef)
            {
                ConvertToBurstShockwave(shockwaveDef, typeof(ShockwaveCast));
            }

            // -- special variant: Tea Time ----------------------------------
            teaTimeDef = CreateTeaTimeDef(false, ReworkIcons.TeaTime ?? (shockwaveDef ? shockwaveDef.icon : null));
            // The Tea Time icon falls back to the shockwave's icon only when ReworkIcons.TeaTime
            // is null and a shockwave def was found.
            AddVariant(skills ? skills.special : null, teaTimeDef);

            // -- state machines ---------------------------------------------
            var bodyMachine = RoR2.EntityStateMachine.FindByCustomName(body, "Body")
                ?? body.GetComponent<RoR2.EntityStateMachine>();

            // The machine named "Body" is used if present, otherwise the first EntityStateMachine
            // on the prefab. After this change, returning to the main state enters
            // ArbiterCharacterMain.
            if (bodyMachine)
            {
                bodyMachine.mainStateType = new EntityStates.SerializableEntityStateType(typeof(ArbiterCharacterMain));
            }

            AddHoverStateMachine(body);
            HoverEnergyEffect.AddTo(root);

            // -- components ---------------------
            body.AddComponent<ShockwaveCombo>();
            body.AddComponent<TeaTimeVisual>();
            body.AddComponent<VanillaSoundbanks>();
            body.AddComponent<BarrierGlow>();
            body.AddComponent<SprintCoat>();
            body.AddComponent<HoverArmPose>();
            body.AddComponent<HoverSound>();
            body.AddComponent<TrimColoredEffects>();
            body.AddComponent<RainbowGlow>();

            var pillar = RiskOfRuinaMod.Modules.Projectiles.pillarPrefab;

            // The pillar prefab is shared by every spawn, so the guard keeps it to one
            // PillarBarrier.
            if (pillar && !pillar.GetComponent<PillarBarrier>())
            {
                pillar.AddComponent<PillarBarrier>();
            }

            // The sweep should clear enemy projectiles. Strip the destroy flag
            // and clear projectiles from a controller instead, so every
            // shockwave projectile, including Tea Time's, gets the same behaviour.
            foreach (var shockwavePrefab in new UnityEngine.GameObject[]
            {
                RiskOfRuinaMod.Modules.Projectiles.shockwaveSmallPrefab,
                RiskOfRuinaMod.Modules.Projectiles.shockwaveMediumPrefab,
                RiskOfRuinaMod.Modules.Projectiles.shockwaveLargePrefab,
                RiskOfRuinaMod.Modules.Projectiles.shockwaveScepterPrefab
            })
            {
                var wave = shockwavePrefab
                    ? shockwavePrefab.GetComponent<RiskOfRuinaMod.Modules.Misc.ArbiterShockwaveController>()
                    : null;

                // The flag is cleared in the same step that adds the component. A second pass
                // therefore finds it false and never adds a second ShockwaveProjectileClear.
                if (wave && wave.destroyProjectiles)
                {
                    wave.destroyProjectiles = false;
                    shockwavePrefab.AddComponent<ShockwaveProjectileClear>();
                }

                // This runs whether or not the destroy flag was set, as long as the scepter prefab
                // has a controller.
                if (wave && shockwavePrefab == RiskOfRuinaMod.Modules.Projectiles.shockwaveScepterPrefab)
                {
                    wave.barrierAmount = Values.shockwaveBarrierFraction;
                }

                if (shockwavePrefab && !shockwavePrefab.GetComponent<PinInPlace>())
                {
                    shockwavePrefab.AddComponent<PinInPlace>();
                }
            }

            // -- skin ------------------------------------------------------
            // The purple-forward skin as a second variant, with a pale
            // lavender trim. Reuses her mesh and default material.
            LavenderSkin.Add(root);
            CoatReweight.Apply(root);
            NightshadeSkin.Add(root);
            RainbowSkin.Add(root);

            // The survivor def is matched by prefab reference. The SeatedRig check guards both
            // display components together, so they are added once as a pair.
            var def = RiskOfRuinaMod.Modules.Prefabs.survivorDefinitions.FirstOrDefault(
                s => s && s.bodyPrefab == body);

            if (def && def.displayPrefab && !def.displayPrefab.GetComponent<SeatedRig>())
            {
                def.displayPrefab.AddComponent<SeatedRig>();
                def.displayPrefab.AddComponent<RainbowGlow>();
            }
        }

        /// <summary>
        /// Re-applies the same burst timing to the scepter shockwave skill def
        /// and creates the scepter Tea Time skill def.
        /// </summary>
        internal static void ApplyScepter()
        {
            // The scepter skill def is converted with its own cast state and otherwise the same
            // stock and timing as the base Shockwave.
            var scepterShockwaveDef = RiskOfRuinaMod.Modules.Skills.scepterShockwaveDef;

            if (scepterShockwaveDef)
            {
                ConvertToBurstShockwave(scepterShockwaveDef, typeof(ScepterShockwaveCast));
            }

            // Icon order: ReworkIcons.TeaTime first. If that is null, the scepter shockwave's icon
            // is used whenever that def exists. The base Tea Time icon is used only when that def
            // is absent.
            scepterTeaTimeDef = CreateTeaTimeDef(true,
                ReworkIcons.TeaTime ?? (scepterShockwaveDef ? scepterShockwaveDef.icon : (teaTimeDef ? teaTimeDef.icon : null)));
        }

        /// <summary>
        /// Three charges, quick recharge, fires after the channel. Used by both
        /// the base Shockwave and Ancient Scepter's shockwave.
        /// </summary>
        private static void ConvertToBurstShockwave(RoR2.Skills.SkillDef def, System.Type state)
        {
            // The cast runs on the "Weapon" machine, so it is not competing with states on the
            // body machine.
            def.activationState = new EntityStates.SerializableEntityStateType(state);
            def.activationStateMachineName = "Weapon";

            // Up to 3 stocks, refilled one at a time every 12 seconds, so going from empty to full
            // takes 36 seconds.
            def.baseMaxStock = Values.shockwaveMaxStock;
            def.baseRechargeInterval = Values.shockwaveChargeCooldown;
            def.rechargeStock = 1;

            // Holding for one charge should not spend two.
            def.requiredStock = 1;
            // Each press spends exactly one stock. mustKeyPress requires a fresh press for the
            // next cast.
            def.stockToConsume = 1;
            def.mustKeyPress = true;
            // The recharge timer starts on activation rather than when the cast ends.
            // cancelSprintingOnActivation false lets her fire while sprinting.
            def.beginSkillCooldownOnSkillEnd = false;
            def.cancelSprintingOnActivation = false;
            def.interruptPriority = EntityStates.InterruptPriority.Skill;
        }

        /// <summary>
        /// The two versions differ only in the token suffix and the state type, e.g. scepter gives
        /// "COF_ARBITER_BODY_SPECIAL_SCEPTERTEATIME" with ScepterTeaTime; every other argument is
        /// shared.
        /// </summary>
        private static RoR2.Skills.SkillDef CreateTeaTimeDef(bool scepter, UnityEngine.Sprite icon)
        {
            return ReworkContent.CreateSkillDef(
                Prefix + (scepter ? "SPECIAL_SCEPTERTEATIME" : "SPECIAL_TEATIME"),
                icon,
                scepter ? typeof(ScepterTeaTime) : typeof(TeaTime),
                "Weapon", 1, Values.teaTimeCooldown,
                false, true,
                EntityStates.InterruptPriority.Skill,
                true, false,
                new[] { "KEYWORD_FEEBLE" });
        }

        /// <summary>
        /// Returns null for a missing slot, a missing family, or an empty variant array, so callers
        /// need only one null check.
        /// </summary>
        private static RoR2.Skills.SkillDef FirstVariant(RoR2.GenericSkill slot)
        {
            var family = slot ? slot.skillFamily : null;

            if (!family || family.variants == null || family.variants.Length == 0)
            {
                return null;
            }

            return family.variants[0].skillDef;
        }

        /// <summary>
        /// Arrays have a fixed length, so a new array is built each time. For example, a family
        /// with 2 variants gets a 3-element array with the new def at index 2.
        /// </summary>
        private static void AddVariant(RoR2.GenericSkill slot, RoR2.Skills.SkillDef def)
        {
            var family = slot ? slot.skillFamily : null;

            if (!family || !def)
            {
                // The token is only read when def exists; otherwise a generic phrase is used.
                ReworkPlugin.Log("Could not add " + (def ? def.skillNameToken : "a skill") + " to Arbiter's loadout.");
                return;
            }

            family.variants = (family.variants ?? new RoR2.Skills.SkillFamily.Variant[0])
                .Append(new RoR2.Skills.SkillFamily.Variant
                {
                    skillDef = def,
                    viewableNode = new RoR2.ViewablesCatalog.Node(def.skillNameToken, false, null)
                })
                .ToArray();
        }

        /// <summary>
        /// Adds a "Jet" state machine that stays in Idle.
        /// </summary>
        private static void AddHoverStateMachine(UnityEngine.GameObject body)
        {
            // This early return stops a second call from adding another "Jet" machine.
            if (RoR2.EntityStateMachine.FindByCustomName(body, "Jet"))
            {
                return;
            }

            var machine = body.AddComponent<RoR2.EntityStateMachine>();
            machine.customName = "Jet";
            machine.initialStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));
            machine.mainStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));

            // The new machine is appended to the networked machine list and to the death
            // behaviour's idle list when those components exist. Both arrays are rebuilt, and a
            // null array is treated as empty.
            var network = body.GetComponent<RoR2.NetworkStateMachine>();

            if (network)
            {
                network.stateMachines = (network.stateMachines ?? new RoR2.EntityStateMachine[0]).Append(machine).ToArray();
            }

            var death = body.GetComponent<RoR2.CharacterDeathBehavior>();

            if (death)
            {
                death.idleStateMachine = (death.idleStateMachine ?? new RoR2.EntityStateMachine[0]).Append(machine).ToArray();
            }
        }

        /// <summary>
        /// Tries the base game's Merc Focused Assault icon through a blocking Addressables load.
        /// Any exception, or a def without an icon, falls back to the mod bundle's sprite. The
        /// result is null if the bundle is not loaded.
        /// </summary>
        private static UnityEngine.Sprite LoadFairyAssaultIcon()
        {
            try
            {
                var vanilla = UnityEngine.AddressableAssets.Addressables
                    .LoadAssetAsync<RoR2.Skills.SkillDef>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Merc.MercBodyFocusedAssault_asset)
                    .WaitForCompletion();

                if (vanilla && vanilla.icon)
                {
                    return vanilla.icon;
                }
            }
            catch
            {
                // Fall through to the bundle copy.
            }

            return RiskOfRuinaMod.Modules.Asset.mainAssetBundle
                ? RiskOfRuinaMod.Modules.Asset.mainAssetBundle.LoadAsset<UnityEngine.Sprite>("texArbiterUtilityTwoIcon")
                : null;
        }
    }
}

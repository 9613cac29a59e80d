/*
 * Copies Mercenary's Focused Assault settings once and uses them in two chained entity states that
 * make up the Fairy Assault skill. FairyAssaultValues loads the configuration assets into static
 * fields on first use; both states call EnsureLoaded on entry, so whichever runs first does the
 * read. The prep faces the aim direction, hops and holds invincibility, then after an
 * attack-speed-scaled delay the authority switches to the dash. The dash moves the body to a
 * team-specific fake layer, pushes it forward through root motion, and on the server sweeps a
 * sphere each tick so every newly touched enemy is handed to HandleHitServer once. On exit the
 * dash restores the layer, cuts the speed and hops.
 */
using EntityStates;
using HG.GeneralSerializer;
using RiskOfRuinaMod.Modules;
using RiskOfRuinaMod.SkillStates;
using RiskOfRuinaMod.SkillStates.BaseStates;
using RoR2;
using RoR2.Navigation;
using System;
using System.Collections.Generic;
using System.Globalization;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using RoR2BepInExPack;

namespace ArbiterRework
{
    // Fairy Assault copies its values from Mercenary's Focused Assault entity state
    // configurations. Fields that are missing keep the defaults below.
    internal static class FairyAssaultValues
    {
        /// <summary>
        /// These four are only set from the dash asset; an absent field, or an object of another
        /// type (the `as` cast gives null), leaves them null.
        /// </summary>
        internal static NetworkSoundEventDef impactSound;
        internal static GameObject hitEffectPrefab;
        internal static GameObject orbEffect;
        internal static GameObject delayedEffectPrefab;

        // Defaults used both before the first read and if it fails.
        internal static float prepDuration = 0.3f;
        internal static float prepSmallHop = 4f;
        /// <summary>
        /// An empty sound string makes Pick use its fallback at the call site; endSound and
        /// swingSound are played as they are.
        /// </summary>
        internal static string prepSound = "";
        internal static float dashDuration = 0.3f;
        internal static float speedCoefficient = 10f;
        internal static float speedCoefficientOnExit = 0.3f;
        internal static float exitSmallHop = 4f;
        internal static string dashSound = "";
        internal static string endSound = "";
        internal static string swingSound = "";
        internal static float delayedDamageCoefficient = Values.fairyAssaultDamageCoefficient;
        internal static float delayedProcCoefficient = 1f;
        internal static float delay = 1f;
        internal static float delayPerHit = 0f;

        /// <summary>
        /// Static, so one read serves every body for the whole process.
        /// </summary>
        private static bool loaded;

        internal static void EnsureLoaded()
        {
            if (loaded)
            {
                return;
            }
            // Set before reading: an exception partway through must not retry
            // every swing. Defaults hold for the rest of the session.
            loaded = true;

            try
            {
                // Fields are matched by name.
                ApplyConfig(GameAssetPathsBetter.RoR2_Base_Merc.EntityStates_Merc_FocusedAssaultPrep_asset, (name, v) =>
                {
                    switch (name)
                    {
                        case "baseDuration": prepDuration = F(v, prepDuration); break;
                        case "smallHopVelocity": prepSmallHop = F(v, prepSmallHop); break;
                        // `?? ""` keeps the field non-null, so Pick sees an empty string rather
                        // than null.
                        case "enterSoundString": prepSound = v.stringValue ?? ""; break;
                    }
                });

                ApplyConfig(GameAssetPathsBetter.RoR2_Base_Merc.EntityStates_Merc_FocusedAssaultDash_asset, (name, v) =>
                {
                    switch (name)
                    {
                        case "baseDuration": dashDuration = F(v, dashDuration); break;
                        case "speedCoefficient": speedCoefficient = F(v, speedCoefficient); break;
                        case "speedCoefficientOnExit": speedCoefficientOnExit = F(v, speedCoefficientOnExit); break;
                        case "exitSmallHop": exitSmallHop = F(v, exitSmallHop); break;
                        case "beginStateSoundString": dashSound = v.stringValue ?? ""; break;
                        case "endSoundString": endSound = v.stringValue ?? ""; break;
                        case "beginSwingSoundString": swingSound = v.stringValue ?? ""; break;
                        case "impactSound": impactSound = v.objectValue as NetworkSoundEventDef; break;
                        case "hitEffectPrefab": hitEffectPrefab = v.objectValue as GameObject; break;
                        case "delayedDamageCoefficient": delayedDamageCoefficient = F(v, delayedDamageCoefficient); break;
                        case "delayedProcCoefficient": delayedProcCoefficient = F(v, delayedProcCoefficient); break;
                        case "delay": delay = F(v, delay); break;
                        case "delayPerHit": delayPerHit = F(v, delayPerHit); break;
                        case "orbEffect": orbEffect = v.objectValue as GameObject; break;
                        case "delayedEffectPrefab": delayedEffectPrefab = v.objectValue as GameObject; break;
                    }
                });

                // Unity objects test false when missing, so a null impactSound is logged as the
                // fallback case.
                ReworkPlugin.Log("Fairy Assault: copied Focused Assault (impact sound: " +
                    (impactSound ? impactSound.eventName : "none, using fallback") +
                    ", hit effect: " + (hitEffectPrefab ? hitEffectPrefab.name : "none") + ")");
            }
            catch (Exception e)
            {
                // Fields assigned before the throw keep their copied values; the rest keep the
                // defaults.
                ReworkPlugin.Log("Could not read Focused Assault values, using defaults: " + e.Message);
            }
        }

        // Mercenary's own sound, else the fallback.
        internal static string Pick(string mercSound, string fallback)
        {
            // For example, Pick("", "Play_merc_utility_variant") gives the fallback, while any
            // non-empty Mercenary string wins.
            return string.IsNullOrEmpty(mercSound) ? fallback : mercSound;
        }

        // Values sit in the asset's serialized fields as strings; a field
        // that does not parse takes the default rather than becoming zero.
        private static float F(SerializedValue v, float fallback)
        {
            // Invariant culture, so "0.5" parses as 0.5 whatever the machine's decimal separator
            // is; "abc" or an empty string returns the fallback.
            return !string.IsNullOrEmpty(v.stringValue)
                && float.TryParse(v.stringValue, NumberStyles.Float,
                    CultureInfo.InvariantCulture, out float value)
                ? value : fallback;
        }

        private static void ApplyConfig(string key, Action<string, SerializedValue> apply)
        {
            // WaitForCompletion blocks until the asset is loaded, so the first use of the skill
            // waits on it.
            var config = Addressables.LoadAssetAsync<EntityStateConfiguration>(key).WaitForCompletion();
            // A missing asset or an empty field list just leaves every default in place.
            if (!config || config.serializedFieldsCollection.serializedFields == null)
            {
                return;
            }
            foreach (var sf in config.serializedFieldsCollection.serializedFields)
            {
                apply(sf.fieldName, sf.fieldValue);
            }
        }
    }

    // Preparation: a small hop while facing the aim point and going invincible.
    // No movement and no damage.
    public class FairyAssaultPrep : BaseSkillState
    {
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            FairyAssaultValues.EnsureLoaded();
            // Faster attack speed means a faster prep.
            duration = FairyAssaultValues.prepDuration / attackSpeedStat;
            PlayAnimation("Gesture, Override", "ChannelSpell", "Spell.playbackRate", duration);
            Util.PlaySound(FairyAssaultValues.Pick(FairyAssaultValues.prepSound, ReworkSounds.DashPrep), gameObject);

            // Committed to the direction before the dash so the player can read where
            // the Arbiter is going.
            Ray aimRay = GetAimRay();
            if (characterDirection)
            {
                characterDirection.forward = aimRay.direction;
                characterDirection.moveVector = aimRay.direction;
            }
            if (characterMotor)
            {
                // SmallHop comes from the base state; it only runs when there is a motor to push.
                SmallHop(characterMotor, FairyAssaultValues.prepSmallHop);
            }
            if (NetworkServer.active)
            {
                // Cleared again in OnExit.
                characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
            }
        }

        public override void OnExit()
        {
            if (NetworkServer.active)
            {
                // Takes off the stack added in OnEnter, then adds a 0.2 s timed stack that runs
                // over into the dash's own stack.
                characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
                // A short carry-over of invincibility into the dash.
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.2f);
            }
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Only the authority advances the state machine; other instances follow the state it
            // picks.
            if (isAuthority && fixedAge > duration)
            {
                outer.SetNextState(new FairyAssaultDash());
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

    // Dash: a forward burst at FairyAssaultValues.speedCoefficient, passing through
    // enemies. Each new target touched is handed to the server's hit handling,
    // and the burst ends with a speed cut and a small hop.
    public partial class FairyAssaultDash : BaseSkillState
    {
        /// <summary>
        /// Keyed by HealthComponent, so a body with several hurt boxes counts once per dash, across
        /// every search including the last one in OnExit.
        /// </summary>
        private readonly HashSet<HealthComponent> hitTargets = new HashSet<HealthComponent>();
        /// <summary>
        /// Reused for every search rather than allocating a new list each tick.
        /// </summary>
        private readonly List<HurtBox> hurtBoxBuffer = new List<HurtBox>();

        private Vector3 dashVector;
        private int originalLayer;
        /// <summary>
        /// Counts distinct targets hit this dash and feeds the arrival stagger.
        /// </summary>
        private int hitCount;
        private DashTrail trail;

        /// <summary>
        /// For example, a unit aim direction, 7 move speed and a coefficient of 10 give 70 units
        /// per second.
        /// </summary>
        private Vector3 DashVelocity => dashVector * moveSpeedStat * FairyAssaultValues.speedCoefficient;

        public override void OnEnter()
        {
            base.OnEnter();
            FairyAssaultValues.EnsureLoaded();
            // Straight out the camera so what the player aims at is what they dash at;
            // without an input bank, the body's forward.
            dashVector = inputBank ? inputBank.cameraAimDirection : transform.forward;

            // Like Focused Assault, the Arbiter passes through enemies during the dash.
            originalLayer = gameObject.layer;
            // The fake team layer keeps the body from colliding with enemies; the motor must
            // rebuild its collidable layers to see the change, and OnExit does the same after
            // restoring.
            gameObject.layer = LayerIndex.GetAppropriateFakeLayerForTeam(teamComponent.teamIndex).intVal;
            if (characterMotor)
            {
                characterMotor.Motor.RebuildCollidableLayers();
                // Ungrounding stops the motor snapping the body to the floor, and zeroing the
                // velocity drops earlier momentum so only the root motion moves it.
                characterMotor.Motor.ForceUnground();
                characterMotor.velocity = Vector3.zero;
            }

            if (characterDirection)
            {
                characterDirection.forward = dashVector;
            }

            // A swing on the gesture layer for the dash's length.
            PlayCrossfade("Gesture, Override", "Swipe2", "Swipe.playbackRate", FairyAssaultValues.dashDuration, 0.05f);
            // With the mod's sound bank, its own dash sound plays; otherwise Mercenary's dash and
            // swing sounds play, and a missing dash sound falls back to the named event.
            if (ReworkSounds.bankLoaded)
            {
                Util.PlaySound(ReworkSounds.FairyAssaultDash, gameObject);
            }
            else
            {
                Util.PlaySound(FairyAssaultValues.Pick(FairyAssaultValues.dashSound, ReworkSounds.Dash), gameObject);
                Util.PlaySound(FairyAssaultValues.swingSound, gameObject);
            }
            if (Asset.armSwingEffect)
            {
                EffectManager.SimpleMuzzleFlash(Asset.armSwingEffect, gameObject, "SwingRight", false);
            }

            if (NetworkServer.active)
            {
                // A second stack, on top of the timed one left by the prep.
                characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
            }

            // Trail along the path, from the Arbiter's core.
            trail = DashTrail.Begin(
                characterBody.coreTransform ? characterBody.coreTransform : transform,
                modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<CharacterModel>() : null);
        }

        // Movement runs on the authority, target checks on the server only.
        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && characterMotor)
            {
                // Root motion adds this distance for one step: at 70 units per second and a 0.02 s
                // step, the body moves 1.4 units.
                Vector3 velocity = DashVelocity;
                // Moved through root motion rather than by overwriting the velocity,
                // which fought the character motor.
                characterMotor.rootMotion += velocity * Time.fixedDeltaTime;

                if (characterDirection)
                {
                    characterDirection.forward = velocity;
                    characterDirection.moveVector = velocity;
                }

                characterBody.isSprinting = true;
            }

            if (NetworkServer.active)
            {
                SearchForTargetsServer();
            }

            // Unlike the prep, the dash length is not scaled by attack speed.
            if (isAuthority && fixedAge >= FairyAssaultValues.dashDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void SearchForTargetsServer()
        {
            // A touch wider than the burst's path, so a target the dash passes
            // beside still counts as hit.
            SphereSearch search = new SphereSearch
            {
                origin = characterBody.corePosition,
                radius = Values.fairyAssaultHitRadius
            };
            // The precise entity mask finds hurt boxes rather than world geometry.
            search.mask = LayerIndex.entityPrecise.mask;
            search.queryTriggerInteraction = QueryTriggerInteraction.UseGlobal;

            hurtBoxBuffer.Clear();
            // The chain keeps enemy-team hurt boxes only, sorts them nearest first, then keeps one
            // hurt box per entity.
            search.RefreshCandidates()
                .FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(GetTeam()))
                .OrderCandidatesByDistance()
                .FilterCandidatesByDistinctHurtBoxEntities()
                .GetHurtBoxes(hurtBoxBuffer);

            for (int i = 0; i < hurtBoxBuffer.Count; i++)
            {
                HurtBox hurtBox = hurtBoxBuffer[i];
                HealthComponent healthComponent = hurtBox ? hurtBox.healthComponent : null;
                // HashSet.Add returns false for a target already hit, so each body is handled once
                // per dash; dead or missing targets are skipped.
                if (healthComponent && healthComponent.alive && hitTargets.Add(healthComponent))
                {
                    hitCount++;
                    // Arrivals stagger behind each other.
                    HandleHitServer(hurtBox, healthComponent, FairyAssaultValues.delay + FairyAssaultValues.delayPerHit * hitCount);
                }
            }
        }

        public override void OnExit()
        {
            if (trail)
            {
                trail.End();
            }

            if (NetworkServer.active)
            {
                // The full dash gets checked once more, then invincibility ends with it.
                SearchForTargetsServer();
                // Takes off only the stack added in OnEnter; any timed stack from the prep runs
                // out by itself.
                characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            }

            if (characterMotor)
            {
                // The speed dies back down and the Arbiter hops once,
                // which is what makes the move feel like a burst and not a glide.
                characterMotor.velocity *= FairyAssaultValues.speedCoefficientOnExit;
                SmallHop(characterMotor, FairyAssaultValues.exitSmallHop);
            }

            if (!ReworkSounds.bankLoaded)
            {
                Util.PlaySound(FairyAssaultValues.endSound, gameObject);
            }

            // Restored after the velocity cut; the rebuild lets the motor collide with enemies
            // again.
            gameObject.layer = originalLayer;
            if (characterMotor)
            {
                characterMotor.Motor.RebuildCollidableLayers();
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}

/*
 * Tea Time pins the body in place, seats it at a table, fires three shockwave bursts of rising
 * tier, then steps it aside and ends the cast. The whole timeline is set in OnEnter from attack
 * speed and run by fixed age in FixedUpdate, with flags so each step happens once. At speed 1 the
 * non-scepter timeline is: table at 0.4 s, bursts at 1.2, 4.2 and 7.2 s, outro at 7.4 s, arm up at
 * 7.7 s, table gone at 8.1 s, cup at 8.28 s and the end at 8.6 s. While seated, the body is in a
 * static set that a GenericSkill hook uses to block all its skills. OnExit undoes the buff, the
 * camera override and the seat.
 */
using EntityStates;
using RiskOfRuinaMod.Modules;
using RoR2;
using RoR2.CameraModes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace ArbiterRework
{
    // Tea Time. Hold still at the table and roll a shockwave out in three bursts.
    // The camera comes down for the length of the cast.
    public class TeaTime : BaseSkillState
    {
        private static CharacterCameraParams cameraParams;

        private Vector3 rootPosition;
        private float sitDuration;
        private float burstInterval;
        private float duration;
        private int burstsFired;
        // After the last burst there's a beat held still, then the arm comes up,
        // the table and cup evaporate and the cast ends.
        private float outroStart;
        private bool outroStarted;
        private bool evaporated;
        private bool cupGone;
        private CameraTargetParams.CameraParamsOverrideHandle cameraHandle;
        // Bursts per cast.
        private const int BurstCount = 3;


        // Set once the arm comes up in the outro.
        private bool armRaised;
        // Set once the table appears, after the short windup.
        private bool seatedDown;

        protected virtual bool IsScepter => false;

        // Bodies currently casting; their skills are blocked by HookSkillLock.
        private static readonly HashSet<CharacterBody> seated = new HashSet<CharacterBody>();
        internal static bool IsSeated(CharacterBody body) => body && seated.Contains(body);

        // No skill of a seated body executes.
        internal static void HookSkillLock()
        {
            // The && short-circuits, so for a seated body the original method is never called and
            // the hook returns false.
            On.RoR2.GenericSkill.ExecuteIfReady += (orig, self) =>
                !IsSeated(self ? self.characterBody : null) && orig(self);
        }

        public override void OnEnter()
        {
            base.OnEnter();
            seated.Add(characterBody);
            // Scaled by attack speed across the whole cast, with a floor of 0.1.
            float speed = Mathf.Max(0.1f, attackSpeedStat);
            sitDuration = Values.teaTimeIntroDuration + Values.teaTimeSitDuration / speed;
            burstInterval = Values.teaTimeBurstInterval / speed;
            // The scepter holds 0.25 s longer after the bursts, divided by attack speed.
            outroStart = sitDuration + (6f + (IsScepter ? Values.teaTimeScepterLinger : Values.teaTimeLinger)) / speed;
            duration = outroStart + Values.teaTimeOutroDuration;
            // Captured once; HoldStill pins to it every tick until the outro moves it.
            rootPosition = transform.position;

            characterBody.SetAimTimer(duration + 0.5f);
            characterBody.outOfCombatStopwatch = 0f;

            // Armed straight away, sat down on the snap.
            PlayAnimation("Gesture, Override", "CastShockwave", "Shockwave.playbackRate", 0.4f);

            // Armor buff for the cast, removed again in OnExit. A missing buff is skipped.
            if (NetworkServer.active && ReworkContent.teaTimeArmorBuff)
            {
                characterBody.AddBuff(ReworkContent.teaTimeArmorBuff);
            }

            if (cameraTargetParams)
            {
                // The handle is kept so OnExit can remove exactly this override, blending in over
                // teaTimeCameraTransitionIn.
                cameraHandle = cameraTargetParams.AddParamsOverride(
                    new CameraTargetParams.CameraParamsOverrideRequest
                    {
                        cameraParamsData = GetCameraParams().data,
                        priority = 0f
                    },
                    Values.teaTimeCameraTransitionIn);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Held still for the whole cast.
            characterBody.isSprinting = false;
            characterBody.outOfCombatStopwatch = 0f;
            HoldStill();

            // The table comes in after a brief windup.
            if (!seatedDown && fixedAge >= Values.teaTimeIntroDuration)
            {
                seatedDown = true;
                Util.PlaySound(ReworkSounds.Snap, gameObject);
                GetComponent<TeaTimeVisual>()?.Show(characterBody);
                // Its own sound for the appearing, when the bank is loaded.
                if (ReworkSounds.bankLoaded)
                {
                    Util.PlaySound(ReworkSounds.TeaAppear, gameObject);
                }
                // Dropped to the seat pose on the snap.
                PlayAnimation("Gesture, Override", "CastShockwaveEnd", "Shockwave.playbackRate", 0.1f);
            }

            // A while and not an if, so a long step past several burst times fires each missed
            // burst in the same tick, in order.
            while (burstsFired < BurstCount && fixedAge >= sitDuration + burstInterval * burstsFired)
            {
                FireBurst();
            }

            // At high attack speed the outro can come before the third burst; they are checked
            // independently.
            if (!outroStarted && fixedAge >= outroStart)
            {
                BeginOutro();
            }

            // After the beat, the arm comes up again.
            if (outroStarted && !armRaised && fixedAge >= outroStart + Values.teaTimeArmRaiseDelay)
            {
                armRaised = true;
                PlayAnimation("Gesture, Override", "CastShockwave", "Shockwave.playbackRate", Values.teaTimeArmRaiseDuration);
            }

            // Gated by time only, but its time is after the outro start, so it always follows
            // BeginOutro.
            if (!evaporated && fixedAge >= outroStart + Values.teaTimeArmRaiseDelay + Values.teaTimeArmRaiseDuration)
            {
                evaporated = true;
                Util.PlaySound(ReworkSounds.Snap, gameObject);
                GetComponent<TeaTimeVisual>()?.EvaporateTable();
            }
            // The cup goes shortly after the table.
            if (evaporated && !cupGone && fixedAge >= outroStart + Values.teaTimeArmRaiseDelay + Values.teaTimeArmRaiseDuration + Values.teaTimeCupDelay)
            {
                cupGone = true;
                GetComponent<TeaTimeVisual>()?.EvaporateCup();
            }

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void FireBurst()
        {
            // Burst n gets tier n: 0,1,2.
            int burst = burstsFired;
            burstsFired++;

            // The burst index doubles as the tier, so only the scepter's third burst gets the
            // stronger shake and the larger last argument.
            bool big = IsScepter && burst >= ShockwaveBlast.MaxTier; // the scepter's last burst is the strong one

            Util.PlaySound(ShockwaveBlast.GetSound(burst, IsScepter), gameObject);
            ShockwaveBlast.Shake(gameObject, big);

            if (isAuthority)
            {
                ShockwaveBlast.Fire(gameObject, transform.position, burst, IsScepter,
                    damageStat, RollCrit(), big ? Values.teaTimeScepterBlastMultiplier : Values.teaTimeDamageMultiplier);
            }
        }

        private void BeginOutro()
        {
            outroStarted = true;

            // The Arbiter steps off to the table's right, or left if that is blocked,
            // then turns to face the table.
            var visual = GetComponent<TeaTimeVisual>();
            Vector3 tableCenter = visual ? visual.TableCenter : rootPosition;
            Vector3 moveRight = (visual ? visual.TableRotation : transform.rotation) * Vector3.right;
            moveRight.y = 0f;
            // Falls back to world right when the table's right points almost straight up or down.
            moveRight = moveRight.sqrMagnitude > 0.001f ? moveRight.normalized : Vector3.right;
            // The step grows with the model's scale: scale 2 gives 2.6, and any scale under 0.5 is
            // floored to 0.65.
            float offset = Values.teaTimeStepAside * Mathf.Max(0.5f,
                characterBody.modelLocator && characterBody.modelLocator.modelTransform
                    ? characterBody.modelLocator.modelTransform.lossyScale.x : 1f);

            // Clearance is checked with a sphere cast against the world.
            Vector3 settled = rootPosition;
            foreach (Vector3 dir in new[] { moveRight, -moveRight })
            {
                Vector3 feet = rootPosition + Vector3.up * 1f;
                // Cast from 1 unit above the feet; the 0.4 extra reach matches the sphere radius,
                // so the whole body fits at the spot.
                if (!Physics.SphereCast(feet, 0.4f, dir,
                        out _, offset + 0.4f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    settled = rootPosition + dir * offset;
                    break;
                }
            }

            // If both sides are blocked the body stays where it sat.
            if (settled != rootPosition)
            {
                // A mist burst where the body reappears.
                MistBurst.SpawnMaterialize(settled, 1.9f * (offset / Values.teaTimeStepAside));
                rootPosition = settled;
                // Without the motor reseat the holdstill just dragged the body back
                // to the cast spot every fixed update.
                if (isAuthority && characterMotor)
                {
                    // Only the authority moves the motor.
                    characterMotor.Motor.SetPosition(settled);
                }
                HoldStill();
            }

            Vector3 toward = tableCenter - settled;
            toward.y = 0f;
            if (characterDirection && toward.sqrMagnitude > 0.01f)
            {
                // Skipped when the body sits almost on the table centre, where the direction would
                // be unstable.
                characterDirection.forward = toward.normalized;
            }

            visual?.BeginOutro();
            if (ReworkSounds.bankLoaded)
            {
                Util.PlaySound(ReworkSounds.TeaAppear, gameObject);
            }
        }

        // Pins the body to the root position.
        private void HoldStill()
        {
            transform.position = rootPosition;
            if (characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
            }
        }

        public override void OnExit()
        {
            // Cancelled before the outro ran: say why.
            if (!outroStarted && !outer.destroying)
            {
                // The next state's type name goes in the log; "none" when there isn't one.
                string next = outer.nextState != null ? outer.nextState.GetType().Name : "none";
                ReworkPlugin.Log($"Tea Time ended early at {fixedAge:0.00}s (next state: {next}).");
            }
            seated.Remove(characterBody);
            // The end pose plays if the arm was raised or the table never appeared; a body cut off
            // while seated keeps its pose.
            if (armRaised || !seatedDown)
            {
                if (!outer.destroying)
                {
                    PlayAnimation("Gesture, Override", "CastShockwaveEnd", "Shockwave.playbackRate", 0.8f);
                }
            }
            // The visual hides itself.
            GetComponent<TeaTimeVisual>()?.RequestHide();
            // Removed even on an interrupted cast, or the armor bonus would stay
            // on a body that no longer casts.
            if (NetworkServer.active && ReworkContent.teaTimeArmorBuff && characterBody.HasBuff(ReworkContent.teaTimeArmorBuff))
            {
                characterBody.RemoveBuff(ReworkContent.teaTimeArmorBuff);
            }

            // isValid guards against removing an override that was never added when no camera
            // target was present at entry.
            if (cameraTargetParams && cameraHandle.isValid)
            {
                cameraTargetParams.RemoveParamsOverride(cameraHandle, Values.teaTimeCameraTransitionOut);
            }

            base.OnExit();
        }

        // Hard to break: only the highest priorities pull the Arbiter out of the cast.
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Vehicle;

        private static CharacterCameraParams GetCameraParams()
        {
            // Built once and cached statically, so every cast and every body share the same
            // parameters.
            if (!cameraParams)
            {
                cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
                cameraParams.name = "ccpArbiterTeaTime";
                cameraParams.data.maxPitch = 70f;
                cameraParams.data.minPitch = -70f;
                cameraParams.data.pivotVerticalOffset = 1.4f;
                cameraParams.data.idealLocalCameraPos = Values.teaTimeCameraPosition;
                cameraParams.data.wallCushion = 0.1f;
                cameraParams.data.fov = 60f;
            }
            return cameraParams;
        }
    }

    // The scepter's version.
    public class ScepterTeaTime : TeaTime
    {
        protected override bool IsScepter => true;
    }
}

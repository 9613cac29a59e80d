/*
 * Holds the mod's tuning numbers as internal constants grouped by ability, so every caller inside
 * the assembly reads one shared set of values. Being const, the numbers are copied into calling
 * code at compile time, so changing one means rebuilding everything that uses it; the camera
 * offset is the exception.
 */
using UnityEngine;

namespace ArbiterRework
{
    internal static class Values
    {
        // Shockwave charge levels (damage and radius)
        internal const float shockwaveMinDamageCoefficient = 5f;
        /// <summary>
        /// The three charge tiers step evenly by 5, from 5 through 10 to 15, with the scepter value
        /// well above the top tier.
        /// </summary>
        internal const float shockwaveMidDamageCoefficient = 10f;
        internal const float shockwaveMaxDamageCoefficient = 15f;
        internal const float shockwaveScepterDamageCoefficient = 50f;

        internal const float shockwaveMaxRadius = 40f;
        internal const float shockwaveScepterRadius = 60f;

        // Shockwave damage properties
        internal const float shockwaveProcCoefficient = 1f;
        internal const float shockwaveBarrierFraction = 0.3f;
        internal const float shockwaveScepterProcCoefficient = 0.5f;

        // Stock charging
        internal const int shockwaveMaxStock = 3;
        internal const float shockwaveChargeCooldown = 12f;
        internal const float shockwaveComboWindow = 4f;

        // Cast timing
        internal const float shockwaveCastDuration = 0.5f;
        internal const float shockwaveFireFraction = 0.2f;

        internal const int lockKillShockwaveTier = 0;

        // Tea Time
        internal const float teaTimeDamageMultiplier = 1.1f;
        internal const float teaTimeArmor = 100f;
        internal const float teaTimeScepterBlastMultiplier = 1.5f;
        internal const float teaTimeIntroDuration = 0.4f;
        internal const float teaTimeCooldown = 50f;
        internal const float teaTimeSitDuration = 0.8f;
        internal const float teaTimeBurstInterval = 3f;
        internal const float teaTimeLinger = 0.2f;
        internal const float teaTimeScepterLinger = 0.45f;
        internal const float teaTimeArmRaiseDelay = 0.3f;
        internal const float teaTimeArmRaiseDuration = 0.4f;
        internal const float teaTimeOutroDuration = 1.2f;
        internal const float teaTimeCupDelay = 0.18f;
        internal const float teaTimeStepAside = 1.3f;
        internal const float teaTimeCameraTransitionIn = 0.5f;
        internal const float teaTimeCameraTransitionOut = 0.8f;
        /// <summary>
        /// Vector3 is a struct and cannot be const, so this is static readonly: it is built once
        /// when the class is first used and stays fixed after that.
        /// </summary>
        internal static readonly Vector3 teaTimeCameraPosition = new Vector3(0f, 1.5f, -14f);

        // Fairy: Shockwave
        internal const float fairyShockwaveDamageCoefficient = 1.5f;
        internal const float fairyShockwaveRadius = 2.5f;
        internal const float fairyShockwaveProcCoefficient = 0.75f;
        internal const float fairyShockwaveForce = 1500f;

        // Fairy: Barrier Pillar
        internal const float pillarBarrierFractionPerSecond = 0.03f;
        /// <summary>
        /// At 0.03 per second, each 0.25-second step comes to 0.0075 if the rate is divided evenly
        /// across steps.
        /// </summary>
        internal const float pillarBarrierInterval = 0.25f;

        // Fairy: Assault
        internal const float fairyAssaultDamageCoefficient = 7f;
        internal const float fairyAssaultHitRadius = 4f;
        internal const int fairyAssaultFairyStacks = 3;
        internal const float fairyAssaultCooldown = 8f;
    }
}

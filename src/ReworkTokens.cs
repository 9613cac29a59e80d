/*
 * Supplies the rework's player-facing text. AddOverlay replaces the text of tokens the Risk of
 * Ruina mod already defines, and Add creates the keys for the new skills and skins. Descriptions
 * are built from shared sentences and from Pct, which turns a damage coefficient into a
 * percentage. The numbers come from Values where it names them; the rest are literals, which must
 * be changed by hand whenever the matching skill value changes.
 */
using System;
using R2API;

namespace ArbiterRework
{
    // Language overlays for every string the rework replaces. Vanilla An Arbiter's
    // tokens otherwise keep describing the old passive and higher damage values.
    internal static class ReworkTokens
    {
        private const string Prefix = "COF_ARBITER_BODY_";
        /// <summary>
        /// Appended only to the scepter versions of the specials.
        /// </summary>
        private const string Blessing = " Every burst gives each enemy hit a <style=cIsUtility>random debuff</style> and each ally a <style=cIsHealing>random buff</style>.";
        // Absent from the Fairy Assault description: that dash does not weaken or shield.
        private const string Weakens = "Enemies caught in it turn <style=cIsUtility>Feeble</style>, and allies inside it gain <style=cIsUtility>Barrier</style>.";

        /// <summary>
        /// Example: 1.5 gives 150, so "150%", and 0.03 gives 3, so "3%". Fractional percentages are
        /// rounded to whole numbers.
        /// </summary>
        private static string Pct(float coefficient) => Math.Round(coefficient * 100f) + "%";

        internal static void Add()
        {
            // Two newlines leave a blank line between each "< ! >" paragraph.
            string nl2 = Environment.NewLine + Environment.NewLine;

            string mainDesc =
                "An Arbiter controls the battlefield from a distance, wearing crowds down with lingering curses and wide bursts of force, and shutting down the biggest threats outright." +
                "<color=#CCD3E0>" + nl2 +
                "< ! > Every hit plants Fairy. Afflicted enemies hurt themselves each time they act, so keep your distance and let them." + nl2 +
                "< ! > Every third Fairy cast throws out a small shockwave. Use it to shove back anything that gets too close." + nl2 +
                "< ! > Lock freezes one dangerous enemy in place. Finish it off while it's frozen to set off a Shockwave burst where it falls." + nl2 +
                "< ! > Pillar speeds up everyone inside it, enemies included, and shields your allies with barrier while they stand in it." + nl2 +
                "< ! > Shockwave fires one burst per press. Chain presses together and each burst hits harder than the last." + nl2 +
                "< ! > Her glowing trim burns brighter the more barrier she has, so you can see how protected she is at a glance." + nl2 +
                "< ! > Hold jump in the air to float." + nl2;

            // Overlays sit on top of the existing token text.
            LanguageAPI.AddOverlay("COF_ARBITER_BODY_DESCRIPTION", mainDesc);
            LanguageAPI.AddOverlay("COF_ARBITER_BODY_PASSIVE_DESCRIPTION",
                "Every attack plants <style=cIsUtility>Fairy</style>. Hold jump in the air to <style=cIsUtility>float</style>. Her trim glows brighter the more <style=cIsHealing>barrier</style> she has.");
            LanguageAPI.AddOverlay("COF_ARBITER_BODY_PRIMARY_FAIRY_DESCRIPTION",
                "Swipe and launch a Fairy bolt, each for <style=cIsDamage>75% damage</style>. Every third cast also releases a <style=cIsUtility>shockwave</style> around you for <style=cIsDamage>"
                + Pct(Values.fairyShockwaveDamageCoefficient) + " damage</style> that knocks enemies away.");
            LanguageAPI.AddOverlay("COF_ARBITER_BODY_SECONDARY_LOCK_DESCRIPTION",
                "Freeze a targeted enemy with <style=cIsUtility>Lock</style>, hitting it for <style=cIsDamage>300% damage</style>. If it dies while Locked, it bursts in a <style=cIsDamage>"
                + Pct(Values.shockwaveMinDamageCoefficient) + " damage</style> Shockwave.");
            LanguageAPI.AddOverlay("COF_ARBITER_BODY_UTILITY_PILLARS_DESCRIPTION",
                "Raise a pillar that strikes for <style=cIsDamage>500% damage</style>. Anyone inside moves and attacks <style=cIsUtility>twice as fast</style>, friend or foe. Allies inside gain <style=cIsUtility>"
                + Pct(Values.pillarBarrierFractionPerSecond) + " of their health as Barrier per second</style>, and enemy projectiles that enter are <style=cIsUtility>erased</style>.");
            // The stock count is concatenated into the text, producing "Stores up to 3 charges."
            LanguageAPI.AddOverlay("COF_ARBITER_BODY_SPECIAL_SHOCKWAVE_DESCRIPTION",
                "Unleash a burst around you for <style=cIsDamage>" + Pct(Values.shockwaveMinDamageCoefficient)
                + " damage</style>. Follow up quickly and the next bursts grow to <style=cIsDamage>"
                + Pct(Values.shockwaveMidDamageCoefficient) + "</style>, then <style=cIsDamage>"
                + Pct(Values.shockwaveMaxDamageCoefficient) + "</style>. Stores up to "
                + Values.shockwaveMaxStock + " charges. "
                + Weakens);
            // Same text as the standard Shockwave up to the third burst, which is listed at 5000%
            // here. The description also gets Blessing.
            LanguageAPI.AddOverlay("COF_ARBITER_BODY_SPECIAL_SCEPTERSHOCKWAVE_DESCRIPTION",
                "Unleash a burst around you for <style=cIsDamage>" + Pct(Values.shockwaveMinDamageCoefficient)
                + " damage</style>. Follow up quickly and the bursts grow, and the third becomes an enormous <style=cIsDamage>"
                + Pct(Values.shockwaveScepterDamageCoefficient) + " damage</style> blast. Stores up to "
                + Values.shockwaveMaxStock + " charges. "
                + Weakens + Blessing);

            LanguageAPI.Add("COF_ARBITER_BODY_UTILITY_FAIRYASSAULT_NAME", "Fairy Assault");
            LanguageAPI.Add("COF_ARBITER_BODY_UTILITY_FAIRYASSAULT_DESCRIPTION",
                "Dash forward, <style=cIsUtility>invincible</style>, <style=cIsUtility>stunning</style> everything you pass through. A second later they take <style=cIsDamage>"
                + Pct(Values.fairyAssaultDamageCoefficient) + " damage</style> and gain <style=cIsUtility>" + Values.fairyAssaultFairyStacks + " Fairy</style>.");

            LanguageAPI.Add("COF_ARBITER_BODY_SPECIAL_TEATIME_NAME", "Tea Time");
            // teaTimeArmor is written out as "100", matching the flat +100 armor that the stat hook
            // applies while the buff is active. Pct(5.5f) reads "550%".
            LanguageAPI.Add("COF_ARBITER_BODY_SPECIAL_TEATIME_DESCRIPTION",
                "Summon your table and sit down for tea, rooted in place with <style=cIsUtility>+" + Values.teaTimeArmor + " armor</style>. Release three bursts while you sip, for <style=cIsDamage>"
                + Pct(5.5f) + "</style>, <style=cIsDamage>" + Pct(11f)
                + "</style> and <style=cIsDamage>" + Pct(16.5f) + " damage</style>. " + Weakens);
            LanguageAPI.Add("COF_ARBITER_BODY_SPECIAL_SCEPTERTEATIME_NAME", "Undegraded Tea Time");
            // Shares the standard Tea Time wording except for the third burst, which is listed at
            // 7500%, and the added Blessing.
            LanguageAPI.Add("COF_ARBITER_BODY_SPECIAL_SCEPTERTEATIME_DESCRIPTION",
                "Summon your table and sit down for tea, rooted in place with <style=cIsUtility>+" + Values.teaTimeArmor + " armor</style>. Release three bursts while you sip, for <style=cIsDamage>"
                + Pct(5.5f) + "</style>, <style=cIsDamage>" + Pct(11f)
                + "</style>, then an enormous <style=cIsDamage>" + Pct(75f) + " damage</style> blast. " + Weakens + Blessing);

            LanguageAPI.Add("COF_ARBITER_BODY_LAVENDER_SKIN_NAME", "Lavender");
            LanguageAPI.Add("COF_ARBITER_BODY_NIGHTSHADE_SKIN_NAME", "Nightshade");
            LanguageAPI.Add("COF_ARBITER_BODY_RAINBOW_SKIN_NAME", "Rainbow");
        }
    }
}

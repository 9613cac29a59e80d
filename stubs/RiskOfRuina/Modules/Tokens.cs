// Stand-in for the Risk of Ruina mod's language tokens for An Arbiter: name, passive, skills, keywords, skin.
using R2API;

namespace RiskOfRuinaMod.Modules
{
    internal static class Tokens
    {
        // Token, text; her own tokens lack the "COF_ARBITER_BODY_" prefix here.
        private static readonly string[] tokens =
        {
            "NAME", "An Arbiter",
            "DESCRIPTION", "An Arbiter judges from afar, binding her foes and shielding her allies.",
            "DEFAULT_SKIN_NAME", "Default",
            "PASSIVE_NAME", "Arbiter",
            "PASSIVE_DESCRIPTION", "Her <style=cIsUtility>Fairy</style> stacks wear down whatever she strikes.",
            "PRIMARY_FAIRY_NAME", "Fairy",
            "PRIMARY_FAIRY_DESCRIPTION", "Swing for <style=cIsDamage>75% damage</style>, applying <style=cIsUtility>Fairy</style>.",
            "SECONDARY_LOCK_NAME", "Lock",
            "SECONDARY_LOCK_DESCRIPTION", "Hit the nearest enemy ahead for <style=cIsDamage>300% damage</style> and <style=cIsUtility>Lock</style> it.",
            "UTILITY_PILLARS_NAME", "Pillar",
            "UTILITY_PILLARS_DESCRIPTION", "Raise a pillar that <style=cIsUtility>speeds up</style> everyone near it.",
            "SPECIAL_SHOCKWAVE_NAME", "Shockwave",
            "SPECIAL_SHOCKWAVE_DESCRIPTION", "Blast everything around you for <style=cIsDamage>1000% damage</style>.",
            "SPECIAL_SCEPTERSHOCKWAVE_NAME", "Undegraded Shockwave",
            "SPECIAL_SCEPTERSHOCKWAVE_DESCRIPTION", "Blast everything around you for <style=cIsDamage>2000% damage</style>.",
            "KEYWORD_FAIRY", "<style=cKeywordName>Fairy</style>Deals 20% damage per stack every second.",
            "KEYWORD_LOCK", "<style=cKeywordName>Lock</style>Held in place for 5 seconds, one less for each earlier Lock.",
            "KEYWORD_FEEBLE", "<style=cKeywordName>Feeble</style>Deals 30% less damage."
        };

        internal static void Add()
        {
            for (int i = 0; i < tokens.Length; i += 2)
            {
                LanguageAPI.Add((tokens[i].StartsWith("KEYWORD_") ? "" : "COF_ARBITER_BODY_") + tokens[i], tokens[i + 1]);
            }
        }
    }
}

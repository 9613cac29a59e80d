// Stand-in for the Risk of Ruina mod's language tokens for An Arbiter: name, passive, skills, keywords, skin.
using R2API;

namespace RiskOfRuinaMod.Modules
{
    internal static class Tokens
    {
        internal static void Add()
        {
            const string prefix = "COF_ARBITER_BODY_";
            LanguageAPI.Add(prefix + "NAME", "An Arbiter");
            LanguageAPI.Add(prefix + "SUBTITLE", "Arbiter of the Head");
            LanguageAPI.Add(prefix + "DESCRIPTION", "An Arbiter judges from afar, binding her foes and shielding her allies.");
            LanguageAPI.Add(prefix + "LORE", "She enforces the Head's will.");
            LanguageAPI.Add(prefix + "OUTRO_FLAVOR", "..and so she left, the verdict delivered.");
            LanguageAPI.Add(prefix + "OUTRO_FAILURE", "..and so she vanished, the verdict undelivered.");
            LanguageAPI.Add(prefix + "DEFAULT_SKIN_NAME", "Default");

            LanguageAPI.Add(prefix + "PASSIVE_NAME", "Arbiter");
            LanguageAPI.Add(prefix + "PASSIVE_DESCRIPTION", "An Arbiter's <style=cIsUtility>Fairy</style> stacks wear down whatever she strikes.");
            LanguageAPI.Add(prefix + "PRIMARY_FAIRY_NAME", "Fairy");
            LanguageAPI.Add(prefix + "PRIMARY_FAIRY_DESCRIPTION", "Swing for <style=cIsDamage>75% damage</style>, applying <style=cIsUtility>Fairy</style>.");
            LanguageAPI.Add(prefix + "SECONDARY_LOCK_NAME", "Lock");
            LanguageAPI.Add(prefix + "SECONDARY_LOCK_DESCRIPTION", "Hit the nearest enemy in front of you for <style=cIsDamage>300% damage</style> and <style=cIsUtility>Lock</style> it.");
            LanguageAPI.Add(prefix + "UTILITY_PILLARS_NAME", "Pillar");
            LanguageAPI.Add(prefix + "UTILITY_PILLARS_DESCRIPTION", "Raise a pillar that <style=cIsUtility>speeds up</style> everyone near it for 10 seconds.");
            LanguageAPI.Add(prefix + "SPECIAL_SHOCKWAVE_NAME", "Shockwave");
            LanguageAPI.Add(prefix + "SPECIAL_SHOCKWAVE_DESCRIPTION", "Blast everything around you for <style=cIsDamage>1000% damage</style>, making enemies <style=cIsUtility>Feeble</style> and shielding allies.");
            LanguageAPI.Add(prefix + "SPECIAL_SCEPTERSHOCKWAVE_NAME", "Undegraded Shockwave");
            LanguageAPI.Add(prefix + "SPECIAL_SCEPTERSHOCKWAVE_DESCRIPTION", "Blast everything around you for <style=cIsDamage>2000% damage</style> in a wider radius.");

            LanguageAPI.Add("KEYWORD_FAIRY", "<style=cKeywordName>Fairy</style>Deals 20% damage per stack every second.");
            LanguageAPI.Add("KEYWORD_LOCK", "<style=cKeywordName>Lock</style>Held in place for 5 seconds, one less for each time it was Locked before.");
            LanguageAPI.Add("KEYWORD_FEEBLE", "<style=cKeywordName>Feeble</style>Deals 30% less damage.");
        }
    }
}

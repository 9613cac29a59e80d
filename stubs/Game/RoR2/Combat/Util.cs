// Stand-in for the game's Util helpers owned by combat: sound playing and percentage rolls.
using UnityEngine;

namespace RoR2
{
    public static partial class Util
    {
        /// <summary>Posts the sound event on the object; returns the playing id (0 for an empty name).</summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString)) return 0;
            return AkSoundEngine.PostEvent(soundString, gameObject);
        }

        /// <summary>True with the given percent chance (0..100); luck re-rolls for the better or worse.</summary>
        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
        {
            if (percentChance <= 0f) return false;
            if (percentChance >= 100f) return true;
            int rolls = 1 + Mathf.Abs(Mathf.RoundToInt(luck));
            bool success = luck >= 0f ? false : true;
            for (int i = 0; i < rolls; i++)
            {
                bool roll = Random.Range(0f, 100f) < percentChance;
                success = luck >= 0f ? success || roll : success && roll;
            }
            return success;
        }

        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) =>
            CheckRoll(percentChance, 0f, effectOriginMaster);
    }
}

// Stand-in for the game's Util helpers owned by combat: sound playing.
using UnityEngine;

namespace RoR2
{
    public static partial class Util
    {
        // Returns the playing id (0 for an empty name).
        public static uint PlaySound(string soundString, GameObject gameObject) =>
            string.IsNullOrEmpty(soundString) ? 0 : AkSoundEngine.PostEvent(soundString, gameObject);
    }
}

/*
 * Loads the listed stock Wwise soundbanks once per process, from Start or a direct EnsureLoaded
 * call. Loading is skipped in batch mode, and a failing bank is logged without stopping the
 * others.
 */
using UnityEngine;

namespace ArbiterRework
{
    internal class VanillaSoundbanks : MonoBehaviour
    {
        private static readonly string[] banks =
        {
            "char_Merc",
        };

        private static bool loaded;

        private void Start() => EnsureLoaded();

        internal static void EnsureLoaded()
        {
            if (loaded || Application.isBatchMode) return;
            // Set before the loop, so banks that fail are not retried.
            loaded = true;
            foreach (string bank in banks)
                try { AkBankManager.LoadBank(bank, false, false); }
                catch (System.Exception e) { ReworkPlugin.Log("Could not load soundbank " + bank + ": " + e.Message); }
        }
    }
}

/*
 * Holds the event names the rework plays and loads its own Wwise bank from an embedded resource.
 * LoadBank reads the whole resource into memory and hands the bytes to R2API's SoundAPI. It sets
 * bankLoaded only on success. A missing resource or any exception is logged and never thrown, so
 * startup continues without the custom sounds.
 */
using System.IO;
using System.Reflection;

namespace ArbiterRework
{
    // The rework's own soundbank, embedded in the DLL and loaded beside the
    // vanilla banks.
    internal static class ReworkSounds
    {
        internal const string Shockwave = "Play_Binah_Shockwave";
        internal const string BigShockwaveBoom = "Play_Abiter_Special_Boom";
        internal const string DashPrep = "Play_merc_utility_variant_buildup";
        internal const string Dash = "Play_merc_utility_variant";
        internal const string MercImpactFallback = "Play_merc_sword_impact";
        internal const string HoverLoop = "Play_ArbiterRework_Hover";
        internal const string FairyAssaultDash = "Play_ArbiterRework_Dash";
        internal const string SwipeEcho1 = "Play_ArbiterRework_SwipeEcho1";
        internal const string SwipeEcho2 = "Play_ArbiterRework_SwipeEcho2";
        // Tea Time: the table appearing/vanishing and the cup going away.
        internal const string TeaAppear = "Play_ArbiterRework_TeaAppear";
        internal const string TeaTableVanish = "Play_ArbiterRework_TeaTableVanish";
        internal const string TeaCupVanish = "Play_ArbiterRework_TeaCupVanish";
        internal const string Snap = "Ruina_Snap";

        /// <summary>
        /// False until the bank has been added, and left false after any failure.
        /// </summary>
        internal static bool bankLoaded;

        internal static void LoadBank()
        {
            try
            {
                // The resource name is built from the assembly's default namespace followed by the
                // folder path of the .bnk file.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ArbiterRework.Sounds.ArbiterRework.bnk"))
                {
                    if (stream == null)
                    {
                        ReworkPlugin.Log("The rework's soundbank is missing from the DLL.");
                        return;
                    }
                    byte[] bytes = new byte[stream.Length];
                    int read = 0;
                    while (read < bytes.Length) read += stream.Read(bytes, read, bytes.Length - read);
                    R2API.SoundAPI.SoundBanks.Add(bytes);
                    bankLoaded = true;
                }
            }
            catch (System.Exception e)
            {
                // Only the exception message is logged, and the plugin keeps loading.
                ReworkPlugin.Log("Could not load the rework's soundbank: " + e.Message);
            }
        }
    }
}

// Stand-in for the Ancient Scepter mod's plug-in: when BepInEx loads it, it creates the scepter item.
using BepInEx;

namespace AncientScepter
{
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class AncientScepterMain : BaseUnityPlugin
    {
        public const string MODUID = "com.DestroyedClone.AncientScepter";
        public const string MODNAME = "StandaloneAncientScepter";
        public const string MODVERSION = "1.0.0";

        private void Awake()
        {
            new AncientScepterItem().Init();
            Logger.LogInfo("Ancient Scepter ready.");
        }
    }
}

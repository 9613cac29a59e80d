// Stand-in for the Risk of Ruina mod's plug-in: unless its config turns her off, Awake builds An Arbiter
// (body, display, survivor, skills, projectiles, buffs, DoT, asset bundle, effects, tokens) and hands her
// to the game through a content pack; with the scepter mod loaded it registers her scepter Shockwave.
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using RiskOfRuinaMod.Modules;
using RoR2;

namespace RiskOfRuinaMod
{
    [BepInDependency(ScepterGUID, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(MODUID, "UnofficialRiskOfRuina", "1.0.0")]
    public class RiskOfRuinaPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.Moonlol.UnofficialRiskOfRuina";
        private const string ScepterGUID = "com.DestroyedClone.AncientScepter";

        private void Awake()
        {
            if (!Config.Bind("An Arbiter", "Enabled", true, "Adds An Arbiter as a survivor.").Value)
            {
                Logger.LogInfo("An Arbiter is disabled in the config.");
                return;
            }

            Asset.Initialize();
            Buffs.Initialize();
            DoTCore.Initialize();
            Projectiles.Initialize();
            Modules.Survivors.AnArbiter.Create();
            Tokens.Add();
            if (Chainloader.PluginInfos.ContainsKey(ScepterGUID))
            {
                Skills.CreateScepterSkills();
                RegisterScepter();
            }
            new ContentPacks().Initialize();
            Logger.LogInfo("An Arbiter is ready.");
        }

        // Kept apart so the scepter assembly is only touched when its plug-in is loaded.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterScepter()
        {
            AncientScepter.AncientScepterItem.instance?.RegisterScepterSkill(Skills.scepterShockwaveDef, "ArbiterBody", SkillSlot.Special, 0);
        }
    }
}

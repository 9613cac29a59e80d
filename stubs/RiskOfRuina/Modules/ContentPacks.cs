// Stand-in for the Risk of Ruina mod's content pack provider: hands the game her body, survivor, skills,
// buffs, projectiles, effects and entity states.
using System.Collections;
using RiskOfRuinaMod.Modules.Misc;
using RiskOfRuinaMod.SkillStates;
using RoR2;
using RoR2.ContentManagement;

namespace RiskOfRuinaMod.Modules
{
    internal class ContentPacks : IContentPackProvider
    {
        private readonly ContentPack contentPack = new ContentPack();

        public string identifier => RiskOfRuinaPlugin.MODUID;

        internal void Initialize()
        {
            ContentManager.collectContentPackProviders += add => add(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.bodyPrefabs.Add(Prefabs.bodyPrefabs.ToArray());
            contentPack.survivorDefs.Add(Prefabs.survivorDefinitions.ToArray());
            contentPack.skillDefs.Add(Skills.skillDefs.ToArray());
            contentPack.skillFamilies.Add(Skills.skillFamilies.ToArray());
            contentPack.buffDefs.Add(Buffs.buffDefs.ToArray());
            contentPack.projectilePrefabs.Add(Projectiles.projectilePrefabs.ToArray());
            contentPack.effectDefs.Add(Asset.effectPrefabs.ConvertAll(effect => new EffectDef(effect)).ToArray());
            contentPack.entityStateTypes.Add(new[]
            {
                typeof(FairyCombo), typeof(Lock), typeof(Pillar), typeof(ShockwaveState), typeof(ScepterShockwaveState),
                typeof(LockState)
            });
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            ContentPack.Copy(contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}

// One test a job (shared/DESIGN.md, "The jobs"), through the plug-in as the example's host loads it.
using System.Globalization;
using System.Linq;
using EntityStates;
using EntityStates.Mage;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace ArbiterRework.Tests
{
    /// <summary>
    /// Each test runs against the one game booted by the shared BootedGame fixture. The base
    /// constructor clears the scene, stages the spawner, seeds Random with 1 and opens a fresh
    /// Session, so hits, states and reported events start empty and repeat from run to run. Tests
    /// that need a different config boot through Isolated.Run instead, which uses its own load
    /// context and a temporary config file.
    /// </summary>
    public class JobTests : GameTest
    {
        /// <summary>
        /// xUnit supplies the booted game because GameTest places every subclass in the "game"
        /// collection.
        /// </summary>
        public JobTests(BootedGame game) : base(game) { }

        [Fact]
        public void Start_applies_the_rework_after_risk_of_ruina_builds_her()
        {
            GameObject body = ArbiterSetup.FindArbiterBody();
            Assert.NotNull(ReworkPlugin.instance);
            Assert.Equal(typeof(ArbiterCharacterMain), EntityStateMachine.FindByCustomName(body, "Body").mainStateType.stateType);
            Assert.NotNull(EntityStateMachine.FindByCustomName(body, "Jet"));
            Assert.Contains(body.GetComponent<SkillLocator>().special.skillFamily.variants, v => v.skillDef == ArbiterSetup.teaTimeDef);
            Assert.DoesNotContain("not loaded", Game.BootLog.ToString());
        }

        [Fact]
        public void Start_without_her_body_warns_and_adds_nothing()
        {
            string output = Isolated.Run("spawn\ncontent", "com.Moonlol.UnofficialRiskOfRuina", "[An Arbiter]\nEnabled = false\n");
            Assert.Contains("Risk of Ruina's An Arbiter is not loaded (is she disabled in its config?). The rework does nothing.", output);
            Assert.Contains("line 1: An Arbiter is not loaded", output);
            // The second script line, "content", lists the packs; the rework's identifier must not
            // be among them.
            Assert.DoesNotContain("pack " + ReworkPlugin.MODUID, output);
        }

        [Fact]
        public void Content_pack_hands_the_game_the_reworks_assets()
        {
            // Single fails if the rework registered no pack under its identifier or more than one,
            // so a duplicate registration also breaks this test.
            ContentPack pack = ContentManager.loadedContentPacks.Single(p => p.identifier == ReworkPlugin.MODUID);
            Assert.Contains(typeof(FairyAssaultDash), pack.entityStateTypes);
            Assert.Contains(typeof(ScepterTeaTime), pack.entityStateTypes);
            Assert.Contains(pack.skillDefs, s => s.skillNameToken == "COF_ARBITER_BODY_UTILITY_FAIRYASSAULT_NAME");
            Assert.Contains(pack.skillDefs, s => s.skillNameToken == "COF_ARBITER_BODY_SPECIAL_TEATIME_NAME");
            Assert.Contains(pack.buffDefs, b => b.name == "ArbiterTeaTimeArmor");
            // Sequence equality checks both count and order: exactly these two sound events, merc
            // impact first.
            Assert.Equal(new[] { "Play_merc_sword_impact", "Play_Binah_Shockwave" }, pack.networkSoundEventDefs.Select(s => s.eventName));
            Assert.Contains(pack.projectilePrefabs, p => p.name == "ArbiterScepterBlessing");
        }

        [Fact]
        public void Language_overlays_win_and_the_new_names_exist()
        {
            Assert.Equal("Fairy Assault", Language.GetString("COF_ARBITER_BODY_UTILITY_FAIRYASSAULT_NAME"));
            Assert.Equal("Tea Time", Language.GetString("COF_ARBITER_BODY_SPECIAL_TEATIME_NAME"));
            Assert.Equal("Nightshade", Language.GetString("COF_ARBITER_BODY_NIGHTSHADE_SKIN_NAME"));
            // The 1500% matches the 15x third burst checked in the Shockwave test below, so the
            // rework's text must replace Risk of Ruina's own Shockwave description.
            Assert.Contains("then <style=cIsDamage>1500%</style>", Language.GetString("COF_ARBITER_BODY_SPECIAL_SHOCKWAVE_DESCRIPTION"));
            Assert.Contains("Hold jump in the air to <style=cIsUtility>float</style>", Language.GetString("COF_ARBITER_BODY_PASSIVE_DESCRIPTION"));
        }

        [Fact]
        public void Primary_third_swing_fires_the_blast_and_the_ring()
        {
            // Every hit amount below is a multiple of this damage stat, which SpawnArbiter reads
            // after turning crits off.
            float damage = SpawnArbiter();
            Run("enemy Dummy 0 0 2 5000", "aim 0 0 1");
            bool ring = false;
            // Holding the button, rather than pressing it once, keeps each swing chaining into the
            // next.
            Arbiter.inputBank.skill1.PushState(true);
            for (int step = 0; step < 100; step++)
            {
                EngineLoop.Step();
                // The ring is checked on every step and latched, since it may exist for only a few
                // steps. A destroyed object converts to false.
                ring |= Find("ArbiterSwipeRing");
            }
            Arbiter.inputBank.skill1.PushState(false);

            var entered = Reported("state").Where(t => t.Contains("/Weapon entered")).ToList();
            Assert.True(entered.Count(t => t.EndsWith(" FairyComboRework")) >= 3);
            // The stub's FairyCombo must never run on the Weapon machine, so the rework fully
            // replaces the primary.
            Assert.DoesNotContain(entered, t => t.EndsWith(" FairyCombo"));
            // Exact float equality holds because crits are off and the 1.5x comes from the same
            // damage stat. The stub's swing deals only 0.75x, so a 1.5x hit must come from the
            // third-swing blast.
            Assert.Contains(Hits("Dummy"), amount => amount == 1.5f * damage);
            Assert.True(ring);
        }

        [Fact]
        public void Fairy_assault_dashes_through_stuns_and_later_hits_with_fairy()
        {
            // Loadout "utility 1" picks the second utility variant. Near stands 4 m ahead and Far
            // 8 m ahead, slightly off-line.
            float damage = SpawnArbiter("utility 1");
            Run("enemy Near 0 0 4 5000", "enemy Far 0.5 0 8 5000", "aim 0 0 1", "press utility", "wait 0.1");
            Assert.True(Arbiter.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Assert.Equal("FairyAssaultPrep", StateOf(Arbiter, "Body"));
            Run("wait 0.5");
            // After 0.6 s in all she is past z = 8, so the dash has carried her through both
            // enemies. Far is stunned but not yet damaged.
            Assert.True(Arbiter.transform.position.z > 8f);
            Assert.Equal("StunState", StateOf(Body("Far"), "Body"));
            Assert.NotNull(Find("ArbiterDashTrail"));
            Assert.Empty(Hits("Far"));
            Run("wait 1.5");
            // After another 1.5 s each enemy has taken exactly one delayed 7x hit. Far also
            // carries three stacks of the Fairy DoT's buff.
            Assert.Equal(new[] { 7f * damage }, Hits("Near"));
            Assert.Equal(new[] { 7f * damage }, Hits("Far"));
            Assert.Equal(3, Body("Far").GetBuffCount(FairyBuff));
        }

        [Fact]
        public void Shockwave_bursts_grow_by_tier_pin_their_zone_and_clear_enemy_projectiles()
        {
            float damage = SpawnArbiter();
            GenericSkill special = Arbiter.skillLocator.special;
            // Three stocks with a 12 s recharge let the three presses below fire back to back.
            Assert.Equal(3, special.maxStock);
            Assert.Equal(12f, special.skillDef.baseRechargeInterval);
            // Far has 100000 health, so it survives all three bursts (30x in total). The monster
            // projectile is there for the first burst to remove.
            Run("enemy Far 0 0 10 100000", "projectile Monster 3 1 3");
            GameObject enemyShot = Find("PlainProjectile(Clone)");
            Run("press special", "wait 0.2");
            // A destroyed Unity object compares as false, so this passes only if the first burst
            // removed the enemy shot within 0.2 s.
            Assert.False(enemyShot);
            Assert.Contains(Reported("effect"), t => t.StartsWith("camera shake"));
            // Single also requires exactly one pinned zone across all three casts. Later casts
            // must leave that zone where it started, not spawn or move one.
            Transform zone = Object.FindObjectsOfType<PinInPlace>().Single().transform;
            Vector3 start = zone.position;
            Run("wait 0.8", "press special", "wait 1", "press special", "wait 1");
            Assert.Equal(start, zone.position);
            // Bursts of 5x, 10x and 15x, in that order, show three growing tiers. The stub's
            // ShockwaveState deals a single 10x.
            Assert.Equal(new[] { 5f, 10f, 15f }.Select(c => c * damage), Hits("Far"));
        }

        [Fact]
        public void Tea_time_seats_her_armoured_and_locked_then_bursts_three_times_and_steps_aside()
        {
            // Loadout "special 1" picks the second special variant, Tea Time.
            float damage = SpawnArbiter("special 1");
            Run("enemy Far 0 0 20 100000", "press special", "wait 0.5");
            Assert.True(TeaTime.IsSeated(Arbiter));
            // While seated she has 100 armour and a camera override, and the ArbiterTeaTime object
            // exists.
            Assert.Equal(100f, Arbiter.armor);
            Assert.NotEmpty(Arbiter.GetComponent<CameraTargetParams>().activeOverrides);
            Assert.NotNull(Find("ArbiterTeaTime"));
            Run("press primary", "jump on", "wait 0.3", "jump off");
            // Primary and jump are both tried while seated: no primary skill may be reported, and
            // she must stay grounded.
            Assert.DoesNotContain(Reported("skill"), t => t.Contains("PRIMARY"));
            Assert.True(Arbiter.characterMotor.isGrounded);

            Run("wait 8");
            // The same three tiers, each raised by 1.1. With damage D the hits are 5.5D, 11D and
            // 16.5D.
            Assert.Equal(new[] { 5f, 10f, 15f }.Select(c => 1.1f * c * damage), Hits("Far"));
            Assert.False(TeaTime.IsSeated(Arbiter));
            Assert.Equal(0f, Arbiter.armor);
            // Her horizontal distance from the origin must be 1.3 m, compared to two decimal
            // places, so she ends beside where she sat.
            Assert.Equal(1.3f, new Vector2(Arbiter.transform.position.x, Arbiter.transform.position.z).magnitude, 2);
            Assert.NotNull(Find("ArbiterMaterialize"));
            Assert.Null(Find("ArbiterTeaTime"));
            Assert.Empty(Arbiter.GetComponent<CameraTargetParams>().activeOverrides);
        }

        [Fact]
        public void Scepter_makes_the_third_burst_a_wide_blast_with_a_blessing()
        {
            float damage = SpawnArbiter();
            // Far stands 50 m away with a million health. The ally two metres away is there to
            // receive the blessing.
            Run("enemy Far 0 0 50 1000000", "ally Friend 2 0 0", "scepter");
            Assert.Equal(typeof(ScepterShockwaveCast), Arbiter.skillLocator.special.skillDef.activationState.stateType);
            Run("press special", "wait 1", "press special", "wait 1", "press special", "wait 1");

            // Only the top tier reaches 50 m. Earlier blessings may have buffed her (at most 1.5x damage and
            // crits), which still keeps a 15x burst under 50x.
            Assert.True(Hits("Far")[0] >= 50f * damage);
            // One blessing projectile is reported for each of the three bursts.
            Assert.Equal(3, Events.Count(e => e.kind == "projectile" && e.text.StartsWith("ArbiterScepterBlessing")));
            Assert.NotEmpty(Body("Friend").activeBuffDefs);
        }

        [Fact]
        public void Scepter_tea_time_is_registered_with_the_scepter_mod()
        {
            // With Tea Time equipped, the scepter must swap in the scepter Tea Time def, not the
            // scepter Shockwave.
            SpawnArbiter("special 1");
            Run("scepter");
            Assert.Equal(ArbiterSetup.scepterTeaTimeDef, Arbiter.skillLocator.special.skillDef);
            Assert.Equal(typeof(ScepterTeaTime), Arbiter.skillLocator.special.skillDef.activationState.stateType);
        }

        [Fact]
        public void A_locked_enemy_she_kills_bursts_in_a_shockwave()
        {
            float damage = SpawnArbiter();
            // Locked has default health, so the kill command removes it. Beside stands 3 m from it
            // with 5000 health.
            Run("enemy Locked 0 0 10", "enemy Beside 3 0 10 5000");
            Body("Locked").AddTimedBuff(RiskOfRuinaMod.Modules.Buffs.lockDebuff, 5f);
            Run("kill Locked", "wait 0.1");
            // Killing the locked enemy alone must cause exactly one 5x hit on Beside, together
            // with the shockwave sound.
            Assert.Equal(new[] { 5f * damage }, Hits("Beside"));
            Assert.Contains(Reported("sound"), t => t.StartsWith("Play_Binah_Shockwave"));

            Run("enemy Free 0 0 10", "kill Free", "wait 0.1");
            // Killing an enemy without the lock debuff adds no hit, so Beside's count stays at
            // one.
            Assert.Single(Hits("Beside"));
        }

        [Fact]
        public void Holding_jump_while_falling_hovers_with_effect_sound_and_pose()
        {
            SpawnArbiter();
            // Jump is held for a full second, so she rises, then falls and starts hovering.
            Run("jump on", "wait 1");
            Assert.IsType<JetpackOn>(EntityStateMachine.FindByCustomName(Arbiter.gameObject, "Jet").state);
            Transform model = Arbiter.modelLocator.modelTransform;
            Assert.True(model.Find("JetOn").gameObject.activeInHierarchy);
            // A vertical speed above -5 shows the hover is slowing her fall.
            Assert.True(Arbiter.characterMotor.velocity.y > -5f);
            Assert.Contains(Reported("sound"), t => t.StartsWith("Play_ArbiterRework_Hover"));
            Animator animator = model.GetComponent<Animator>();
            int gesture = animator.GetLayerIndex("Gesture, Override");
            // While hovering, the gesture layer plays ChannelSpell. After release it returns to
            // BufferEmpty.
            Assert.Equal("ChannelSpell", animator.GetCurrentStateName(gesture));

            Run("jump off", "wait 0.1");
            Assert.IsType<Idle>(EntityStateMachine.FindByCustomName(Arbiter.gameObject, "Jet").state);
            Assert.False(model.Find("JetOn").gameObject.activeInHierarchy);
            Assert.Equal("BufferEmpty", animator.GetCurrentStateName(gesture));
        }

        [Fact]
        public void Pillar_gives_allies_inside_barrier_at_three_percent_a_second()
        {
            SpawnArbiter();
            Run("ally Inside 3 0 0 1000", "ally Outside 60 0 0 1000");
            // The pillar prefab is placed straight onto the ally and set to the player team,
            // without the Pillar skill.
            GameObject pillar = Object.Instantiate(RiskOfRuinaMod.Modules.Projectiles.pillarPrefab, Body("Inside").transform.position, Quaternion.identity);
            pillar.GetComponent<TeamFilter>().teamIndex = TeamIndex.Player;
            EngineLoop.Step();
            // Worked value: 1000 max health × 3% × 0.25 gives 7.5 barrier after one step. The
            // range accepts up to 1 less.
            Assert.InRange(Body("Inside").healthComponent.barrier, 1000f * 0.03f * 0.25f - 1f, 1000f * 0.03f * 0.25f);
            // The ally 60 m away gets no barrier.
            Assert.Equal(0f, Body("Outside").healthComponent.barrier);
        }

        [Fact]
        public void Barrier_lights_her_trim_and_only_others_wear_the_shell()
        {
            SpawnArbiter();
            Run("ally Friend 3 0 0 100");
            // The friend's 50 barrier lets the test compare its overlays with hers.
            Body("Friend").healthComponent.AddBarrier(50f);
            Run("barrier 110", "wait 0.5");
            Assert.Contains(CharacterModel.barrierMaterial, Overlays(Body("Friend")));
            Assert.DoesNotContain(CharacterModel.barrierMaterial, Overlays(Arbiter));
            Renderer trim = ModelOf(Arbiter).baseRendererInfos[0].renderer;
            float basePower = trim.sharedMaterial.GetFloat("_EmPower");
            // Her barrier must light the trim to over three times the material's own _EmPower.
            Assert.True(EmPower(trim) > 3f * basePower);

            Run("wait 40");
            Assert.Equal(0f, Arbiter.healthComponent.barrier);
            // After 40 s her barrier has decayed to zero, and the trim must return to its base
            // power within two decimals.
            Assert.Equal(basePower, EmPower(trim), 2);
        }

        [Fact]
        public void Skins_are_recoloured_with_icons_and_a_cape_of_its_own()
        {
            SkinDef[] skins = ArbiterSetup.FindArbiterBody().GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins;
            // Skins after the stock one must carry these three name tokens, in this order.
            Assert.Equal(new[] { "COF_ARBITER_BODY_LAVENDER_SKIN_NAME", "COF_ARBITER_BODY_NIGHTSHADE_SKIN_NAME", "COF_ARBITER_BODY_RAINBOW_SKIN_NAME" },
                skins.Skip(1).Select(s => s.nameToken));
            Assert.All(skins.Skip(1), s => Assert.Equal(128, s.icon.texture.width));

            // Texels whose stock colour is a mid grey go onto the purple ramp on the cape, the black one elsewhere.
            Color[] stock = ReadBack(skins[0].rendererInfos[0].defaultMaterial.GetTexture("_MainTex"));
            // Skins index 2 is Nightshade, going by the token order above.
            Texture nightshade = skins[2].rendererInfos[0].defaultMaterial.GetTexture("_MainTex");
            Color[] recoloured = ReadBack(nightshade);
            // The width is used to index both textures, so the stock and recoloured textures must
            // match in size.
            int size = nightshade.width;
            bool MidGrey(int texel)
            {
                Color.RGBToHSV(stock[texel], out _, out float saturation, out float value);
                // Low saturation and value above 0.1 select greys while leaving out near-black
                // texels.
                return saturation < 0.1f && value > 0.1f;
            }
            // Maps a texel index to the UV centre of its pixel. For example, texel 5 in a 4-wide
            // texture is column 1, row 1, giving (0.375, 0.375).
            int Piece(int texel) => UvPieceMask.Arbiter.At((texel % size + 0.5f) / size, (texel / size + 0.5f) / size);
            int cape = Enumerable.Range(0, stock.Length).First(t => MidGrey(t) && Piece(t) == CoatReweight.CoatPiece);
            // Texels in piece 0 are skipped, so the sample lies on a named piece other than the
            // coat. First fails the test if no such texel exists.
            int other = Enumerable.Range(0, stock.Length).First(t => MidGrey(t) && Piece(t) != CoatReweight.CoatPiece && Piece(t) != 0);
            Color capeColour = recoloured[cape];
            // Purple on the cape: blue above 0.2 and greater than red, and red greater than green.
            Assert.True(capeColour.b > 0.2f && capeColour.b > capeColour.r && capeColour.r > capeColour.g);
            // Elsewhere the grey becomes near black, with no channel above 0.16.
            Assert.True(recoloured[other].maxColorComponent <= 0.16f);

            // "skin 3" is Rainbow, the third added skin. Its emission colour must change within a
            // second.
            SpawnArbiter("skin 3");
            Run("wait 0.1");
            Renderer trim = ModelOf(Arbiter).baseRendererInfos[0].renderer;
            Color first = PropertyColor(trim, "_EmColor");
            Run("wait 1");
            Assert.NotEqual(first, PropertyColor(trim, "_EmColor"));
        }

        [Fact]
        public void Sprinting_switches_her_coat_to_its_sprint_form()
        {
            SpawnArbiter();
            SkinnedMeshRenderer coat = ModelOf(Arbiter).mainSkinnedMeshRenderer;
            // Standing still she wears the rerigged coat. Sprinting forward swaps in the sprint
            // mesh, and stopping swaps it back.
            Assert.Equal(CoatReweight.reriggedMesh, coat.sharedMesh);
            Run("move 0 0 1", "sprint on", "wait 0.2");
            Assert.Equal(CoatReweight.sprintMesh, coat.sharedMesh);
            Run("sprint off", "move 0 0 0", "wait 0.2");
            Assert.Equal(CoatReweight.reriggedMesh, coat.sharedMesh);
        }

        [Fact]
        public void Hover_walk_dash_and_platform_effects_take_her_skins_trim()
        {
            SpawnArbiter("skin 1 utility 1");
            Run("wait 0.1");
            Material lavender = ModelOf(Arbiter).baseRendererInfos[0].renderer.sharedMaterial;
            // The Lavender skin's trim colour must differ from the default energy colour.
            // Otherwise the checks below could not tell a tinted effect from an untinted one.
            Color trim = TrimColor.Of(lavender);
            Assert.NotEqual(FxUtil.EnergyColor, trim);
            Transform model = Arbiter.modelLocator.modelTransform;
            Assert.Equal(trim, model.Find("WalkEnergy").GetComponent<ParticleSystem>().main.startColor.colorMin);
            Assert.Equal(trim, model.Find("JetOn/EnergyMotes").GetComponent<ParticleSystem>().main.startColor.colorMin);

            Run("aim 0 0 1", "press utility", "wait 0.4");
            TrailRenderer ribbon = Find("ArbiterDashTrail").transform.Find("EnergyRibbon").GetComponent<TrailRenderer>();
            // The dash trail's first colour key must also match the trim.
            Assert.Equal(trim, ribbon.colorGradient.colorKeys[0].color);
        }

        [Fact]
        public void Title_screen_seats_one_display_at_her_table()
        {
            // The title screen is entered twice, yet only one display may exist, so a second entry
            // must not add another.
            Run("title", "wait 0.1", "title", "wait 0.1");
            GameObject[] displays = Object.FindObjectsOfType<GameObject>().Where(g => g.name == "ArbiterMenuDisplay").ToArray();
            Assert.Single(displays);
            foreach (string prop in new[] { "Table", "Chair" }) Assert.NotNull(displays[0].transform.Find(prop));
            Assert.Equal(CoatReweight.seatedMesh, displays[0].GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh);

            // A separate boot with the rework's title option turned off must show the main menu
            // without the display.
            string output = Isolated.Run("title\nwait 0.1\nscene", ReworkPlugin.MODUID, "[Title Screen]\nShow An Arbiter = false\n");
            Assert.Contains("MainMenu [active]", output);
            Assert.DoesNotContain("ArbiterMenuDisplay", output);
        }

        [Fact]
        public void Icons_and_sound_banks_load_from_the_plugin()
        {
            Assert.Equal(128, ReworkIcons.FairyAssault.texture.width);
            Assert.Equal(ReworkIcons.TeaTime, ArbiterSetup.teaTimeDef.icon);
            // Both the loaded flag and the boot log must show the sound bank.
            Assert.True(ReworkSounds.bankLoaded);
            Assert.Contains("sound bank", Game.BootLog.ToString());
            SpawnArbiter();
            // The char_Merc bank is checked only after she spawns.
            Assert.Contains("char_Merc", AkBankManager.loadedBanks);
        }

        /// <summary>
        /// The buff tied to Risk of Ruina's Fairy DoT, so its count gives the number of Fairy
        /// stacks on an enemy.
        /// </summary>
        private BuffDef FairyBuff => DotController.GetDotDef(RiskOfRuinaMod.Modules.DoTCore.FairyIndex).associatedBuff;
    }
}

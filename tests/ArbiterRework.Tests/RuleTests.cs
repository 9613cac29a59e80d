// The rules, branches and error paths the jobs rest on.
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using EntityStates;
using HG.GeneralSerializer;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace ArbiterRework.Tests
{
    /// <summary>
    /// Each fact drives a booted game through a shared base: string commands passed to Run spawn
    /// bodies, aim, press skills and wait. Hits, Body, Find and Reported read back damage, bodies,
    /// scene objects and logs. Private members are reached through reflection.
    /// </summary>
    public class RuleTests : GameTest
    {
        /// <summary>
        /// The booted game is handed to the base, so every test runs against it rather than
        /// starting a game of its own.
        /// </summary>
        public RuleTests(BootedGame game) : base(game) { }

        /// <summary>
        /// Looks up a non-public static method by name and invokes it with the given arguments. If
        /// no such method exists, GetMethod returns null and the Invoke call throws. If the name is
        /// overloaded, GetMethod throws an ambiguous-match error.
        /// </summary>
        private static object Call(System.Type type, string method, params object[] args) =>
            type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        [Fact]
        public void Shockwave_combo_climbs_within_four_seconds_caps_and_starts_over()
        {
            var combo = new GameObject("combo").AddComponent<ShockwaveCombo>();
            // Each gap is waited out before asking for the next tier with a cap of 2. The first
            // call gives 0. Gaps of 3, 3 and 1 seconds climb to 1, then 2, then stay at the cap of
            // 2. The 5-second gap passes the four-second window, so the combo starts over at 0.
            int[] tiers = new float[] { 0f, 3f, 3f, 1f, 5f }.Select(gap =>
            {
                EngineLoop.Run(gap);
                return combo.NextTier(2);
            }).ToArray();
            Assert.Equal(new[] { 0, 1, 2, 2, 0 }, tiers);
        }

        [Fact]
        public void Shockwave_blast_clamps_its_tier_and_picks_prefab_and_sound()
        {
            Run("ally Caster 0 0 0 100", "enemy Target 0 0 10 100000");
            GameObject caster = Body("Caster").gameObject;
            // Tier 7 is above the top tier and tier -3 is below zero, so the two blasts test
            // clamping at both ends. They must land on Target as 150 and then 50.
            ShockwaveBlast.Fire(caster, caster.transform.position, 7, false, 10f, false);
            ShockwaveBlast.Fire(caster, caster.transform.position, -3, false, 10f, false);
            Assert.Equal(new[] { 150f, 50f }, Hits("Target"));

            // The prefab depends on both the tier and the scepter flag. Tier 2 without the scepter
            // gives the large zone. Tier 3 with it gives the scepter zone. Tiers 1 and 0 give
            // medium and small even with the scepter flag set.
            var p = RiskOfRuinaMod.Modules.Projectiles.shockwaveSmallPrefab;
            Assert.Equal(RiskOfRuinaMod.Modules.Projectiles.shockwaveLargePrefab, ShockwaveBlast.GetZonePrefab(2, false));
            Assert.Equal(RiskOfRuinaMod.Modules.Projectiles.shockwaveScepterPrefab, ShockwaveBlast.GetZonePrefab(3, true));
            Assert.Equal(RiskOfRuinaMod.Modules.Projectiles.shockwaveMediumPrefab, ShockwaveBlast.GetZonePrefab(1, true));
            Assert.Equal(p, ShockwaveBlast.GetZonePrefab(0, true));
            // Only tier 2 with the scepter flag gets the special boom sound. A lower tier or no
            // scepter falls back to the shockwave sound.
            Assert.Equal("Play_Abiter_Special_Boom", ShockwaveBlast.GetSound(2, true));
            Assert.Equal("Play_Binah_Shockwave", ShockwaveBlast.GetSound(2, false));
            Assert.Equal("Play_Binah_Shockwave", ShockwaveBlast.GetSound(1, true));
        }

        [Fact]
        public void Shockwave_cast_sends_its_tier_to_other_instances()
        {
            var writer = new NetworkWriter();
            // The tier is written by one cast class and read by a different one, so both must
            // share the same wire layout. If either changes its OnSerialize or OnDeserialize
            // order, other instances read the wrong tier.
            new ShockwaveCast { tier = 2 }.OnSerialize(writer);
            var copy = new ScepterShockwaveCast();
            copy.OnDeserialize(new NetworkReader(writer.ToArray()));
            Assert.Equal(2, copy.tier);
        }

        [Fact]
        public void Fairy_assault_values_parse_invariantly_fall_back_and_pick_sounds()
        {
            // F reads the serialized string and returns the given fallback of 9 when it can't
            // parse it. Here "0.5" gives 0.5, while "abc" and the empty string both give 9.
            float Parse(string text) => (float)Call(typeof(FairyAssaultValues), "F", new SerializedValue { stringValue = text }, 9f);
            Assert.Equal(0.5f, Parse("0.5"));
            Assert.Equal(9f, Parse("abc"));
            Assert.Equal(9f, Parse(""));
            // Pick keeps a non-empty first string and otherwise returns the fallback.
            Assert.Equal("fallback", FairyAssaultValues.Pick("", "fallback"));
            Assert.Equal("merc", FairyAssaultValues.Pick("merc", "fallback"));

            bool applied = false;
            // The config path points at an asset that does not exist. The callback must never run,
            // and the delayed damage coefficient keeps its value of 7.
            Call(typeof(FairyAssaultValues), "ApplyConfig", "RoR2/Base/Merc/NoSuchConfig.asset",
                new System.Action<string, SerializedValue>((name, value) => applied = true));
            Assert.False(applied);
            Assert.Equal(7f, FairyAssaultValues.delayedDamageCoefficient);
        }

        [Fact]
        public void Fairy_assault_target_that_dies_before_the_orb_takes_nothing()
        {
            SpawnArbiter("utility 1");
            // The 0.6-second wait lets the utility's first hit land. The target is then killed
            // before the later orb arrives.
            Run("enemy Doomed 0 0 4 5000", "aim 0 0 1", "press utility", "wait 0.6");
            Run("kill Doomed", "wait 2");
            // After two more seconds there is still exactly one hit and no fairy buff, so the orb
            // does nothing to a dead target.
            Assert.Single(Hits("Doomed"));
            Assert.Equal(0, Body("Doomed").GetBuffCount(RiskOfRuinaMod.Modules.Buffs.fairyBuff));
        }

        [Fact]
        public void Tea_time_keeps_its_timeline_at_double_attack_speed()
        {
            SpawnArbiter("special 1");
            // Doubling base attack speed should halve only the scaled parts of the skill's
            // timeline. The fixed parts stay the same length.
            Arbiter.baseAttackSpeed = 2f;
            Arbiter.RecalculateStats();
            Run("enemy Far 0 0 20 100000", "press special");
            float start = Time.time;
            var times = new System.Collections.Generic.List<float>();
            // The loop steps one frame at a time while the Weapon machine is still in Tea Time. A
            // new entry in Far's hit list marks a burst at the current elapsed time. The 300-step
            // cap stops the loop if the state never leaves.
            for (int step = 0; step < 300 && EntityStateMachine.FindByCustomName(Arbiter.gameObject, "Weapon").state is TeaTime; step++)
            {
                int before = Hits("Far").Length;
                EngineLoop.Step();
                if (Hits("Far").Length > before) times.Add(Time.time - start);
            }
            float end = Time.time - start;
            // Bursts at 0.4 + 0.8/2 and every 3/2 s after; the end at that plus 6.2/2 + 1.2.
            Assert.Equal(new[] { 0.8f, 2.3f, 3.8f }, times.Select(t => (float)System.Math.Round(t, 1)));
            Assert.Equal(5.1f, end, 1);
        }

        [Fact]
        public void Tea_time_cut_short_logs_and_cleans_up()
        {
            SpawnArbiter("special 1");
            Run("press special", "wait 1");
            // The skill is forced out after one second by setting Idle as the next state on the
            // Weapon machine. This is the early-exit path rather than the normal end.
            EntityStateMachine.FindByCustomName(Arbiter.gameObject, "Weapon").SetNextState(new Idle());
            Run("wait 0.3");
            // The log line must name the state that cut the skill short. Every piece of state the
            // skill set up must be gone: the seat, the armor buff, the tea-time object and the
            // model's invisibility count.
            Assert.Contains(Reported("log"), t => t.Contains("Tea Time ended early at") && t.Contains("(next state: Idle)"));
            Assert.False(TeaTime.IsSeated(Arbiter));
            Assert.False(Arbiter.HasBuff(ReworkContent.teaTimeArmorBuff));
            Assert.Null(Find("ArbiterTeaTime"));
            Assert.Equal(0, ModelOf(Arbiter).invisibilityCount);
        }

        [Fact]
        public void Tea_set_stands_on_a_platform_unless_its_whole_footprint_is_grounded()
        {
            SpawnArbiter("special 1");
            // At the spawn point the whole footprint is grounded, so no platform appears.
            Run("press special", "wait 0.5");
            Assert.Null(Find("ArbiterTeaPlatform"));

            SpawnArbiter("special 1");
            // The arbiter is moved to where the test expects only part of the footprint to be over
            // ground, which is enough to need a platform.
            Arbiter.transform.position = new Vector3(999.8f, 0f, 0f);
            Run("wait 0.1", "press special", "wait 0.5");
            Assert.NotNull(Find("ArbiterTeaPlatform"));
            Transform platform = Find("ArbiterTeaPlatform").transform;
            Run("wait 0.3");
            // Every live mote of the platform's particle system must sit above the platform's top.
            // A 0.001 tolerance allows for float error, and an empty system fails the count check.
            var motes = new ParticleSystem.Particle[60];
            int count = platform.Find("Motes").GetComponent<ParticleSystem>().GetParticles(motes);
            Assert.NotEqual(0, count);
            Assert.All(motes.Take(count), mote => Assert.True(mote.position.y > platform.position.y - 0.001f));

            SpawnArbiter("special 1");
            Arbiter.transform.position = new Vector3(0f, 6f, 0f);
            Run("press special", "wait 0.5");
            // The count is 2 because the platform from the previous case is still in the scene
            // when the airborne cast adds its own.
            Assert.Equal(2, Object.FindObjectsOfType<GameObject>().Count(g => g.name == "ArbiterTeaPlatform"));
        }

        [Fact]
        public void Hover_waits_for_the_fall_and_ends_on_release()
        {
            SpawnArbiter();
            Run("jump on", "wait 0.1");
            // While rising with jump held, the Jet machine stays Idle, so hover must not start
            // before the fall.
            Assert.True(Arbiter.characterMotor.velocity.y > 0f);
            Assert.IsType<Idle>(EntityStateMachine.FindByCustomName(Arbiter.gameObject, "Jet").state);
            // After a second of holding and then releasing, Jet is Idle again and the body falls
            // faster than 1 unit per second, so hover has ended.
            Run("wait 1", "jump off", "wait 0.1");
            Assert.IsType<Idle>(EntityStateMachine.FindByCustomName(Arbiter.gameObject, "Jet").state);
            Assert.True(Arbiter.characterMotor.velocity.y < -1f);
        }

        [Fact]
        public void Scepter_blessing_pools_stay_aligned_and_lock_shortens_with_resistance()
        {
            // EnsurePools fills the buff and duration arrays. These are index-aligned, so buffs[7]
            // (no cooldowns) lasts durations[7], which is 5 seconds.
            Call(typeof(ScepterBlessing), "EnsurePools");
            var buffs = (BuffDef[])typeof(ScepterBlessing).GetField("buffs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var durations = (float[])typeof(ScepterBlessing).GetField("buffDurations", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(9, buffs.Length);
            Assert.Equal(RoR2Content.Buffs.NoCooldowns, buffs[7]);
            Assert.Equal(new[] { 8f, 5f }, new[] { durations[0], durations[7] });

            BuffDef lockDebuff = RiskOfRuinaMod.Modules.Buffs.lockDebuff, resist = RiskOfRuinaMod.Modules.Buffs.lockResistBuff;
            Run("enemy Resisting 0 0 5 1000", "enemy Immune 0 0 8 1000");
            CharacterBody resisting = Body("Resisting"), immune = Body("Immune");
            // Two resist stacks should allow the lock and raise resistance to 3. Five stacks
            // should refuse the lock entirely.
            resisting.SetBuffCount(resist, 2);
            immune.SetBuffCount(resist, 5);
            Call(typeof(ScepterBlessing), "GiveLock", resisting);
            Call(typeof(ScepterBlessing), "GiveLock", immune);
            Assert.Equal(3, resisting.GetBuffCount(resist));
            Assert.False(immune.HasBuff(lockDebuff));
            // A second GiveLock while the lock is still on must not add another resist stack.
            Call(typeof(ScepterBlessing), "GiveLock", resisting);
            Assert.Equal(3, resisting.GetBuffCount(resist));
            // With 2 prior resist stacks, the lock must still be present at 2.9 seconds and gone
            // by 3.1 seconds.
            Run("wait 2.9");
            Assert.True(resisting.HasBuff(lockDebuff));
            Run("wait 0.2");
            Assert.False(resisting.HasBuff(lockDebuff));
        }

        [Fact]
        public void Scepter_compat_fails_softly_without_the_mod_or_its_method()
        {
            const string guid = ScepterCompat.GUID;
            PluginInfo real = Chainloader.PluginInfos[guid];
            try
            {
                // With the plugin entry removed, Installed is false and registration returns false
                // instead of throwing.
                Chainloader.PluginInfos.Remove(guid);
                Assert.False(ScepterCompat.Installed);
                Assert.False(ScepterCompat.RegisterScepterSkill(ArbiterSetup.scepterTeaTimeDef, "ArbiterBody", SkillSlot.Special, 1));

                // Loading this assembly registers the dummy plugin under the scepter GUID.
                // Installed turns true, but the four-argument method can't be found, so
                // registration fails and a log line is written.
                Chainloader.LoadPlugins(new[] { typeof(WrongScepter).Assembly });
                Assert.True(ScepterCompat.Installed);
                Assert.False(ScepterCompat.RegisterScepterSkill(ArbiterSetup.scepterTeaTimeDef, "ArbiterBody", SkillSlot.Special, 1));
                Assert.Contains(Reported("log"), t => t.Contains("Ancient Scepter found, but RegisterScepterSkill(SkillDef,string,SkillSlot,int) was not."));
            }
            finally
            {
                // The real plugin entry is put back even when an assertion fails, so later tests
                // still see the scepter.
                Chainloader.PluginInfos[guid] = real;
            }
        }

        [Fact]
        public void Lavender_map_keeps_trim_and_grades_greys_both_ways()
        {
            // A saturated brass color must pass through unchanged. A grey of value 0.2 maps onto
            // the lavender ramp at 0.2 / 0.45 ≈ 0.444 and keeps its 0.5 alpha.
            var brass = Color.HSVToRGB(0.12f, 0.8f, 0.8f);
            var grey = new Color(0.2f, 0.2f, 0.2f, 0.5f);
            Assert.Equal(brass, SkinRecolor.LavenderMap(false)(brass));
            Color expected = Color.Lerp(SkinRecolor.DeepLavender, SkinRecolor.Lavender, 0.2f / 0.45f);
            expected.a = 0.5f;
            Assert.Equal(expected, SkinRecolor.LavenderMap(false)(grey));
            // The inverted map sends the same grey along the lavender-to-soft-white ramp at 0.35 /
            // 0.55 ≈ 0.636. Only red is checked, to three places.
            Color inverted = SkinRecolor.LavenderMap(true)(grey);
            Assert.Equal(Color.Lerp(SkinRecolor.Lavender, SkinRecolor.SoftWhite, 0.35f / 0.55f).r, inverted.r, 3);
            // Normalized scales a color so its largest channel is 1. For example, (0.4, 0.2, 0.1)
            // times 2.5 gives (1, 0.5, 0.25). Black has no channel to scale and gives white.
            Assert.Equal(Color.white, SkinRecolor.Normalized(Color.black));
            Assert.Equal(new Color(1f, 0.5f, 0.25f), SkinRecolor.Normalized(new Color(0.4f, 0.2f, 0.1f)));
        }

        [Fact]
        public void Uv_piece_mask_wraps_and_closes_small_gaps_only()
        {
            var mesh = new Mesh
            {
                vertices = new Vector3[3],
                uv = new[] { new Vector2(0.25f, 0.25f), new Vector2(0.5f, 0.25f), new Vector2(0.25f, 0.5f) },
                triangles = new[] { 0, 1, 2 }
            };
            // The triangle is rasterized at 64 texels per side with piece 4 on all three vertices.
            // Each texel is 1/64 of a UV unit.
            var mask = UvPieceMask.Build(mesh, new[] { 4, 4, 4 }, 64);
            Assert.Equal(4, mask.At(0.3f, 0.3f));
            // UVs wrap, so (1.3, -0.7) reads the same texel as (0.3, 0.3).
            Assert.Equal(4, mask.At(1.3f, -0.7f));
            // A point 2.5 texels below the triangle's lower edge still reads 4, because small gaps
            // are closed. At 5.5 texels below, it reads 0.
            Assert.Equal(4, mask.At(0.3f, 0.25f - 2.5f / 64f));
            Assert.Equal(0, mask.At(0.3f, 0.25f - 5.5f / 64f));
            // A piece array that is shorter than the mesh's vertex count yields no mask.
            Assert.Null(UvPieceMask.Build(mesh, new[] { 4, 4 }, 64));
        }

        [Fact]
        public void Coat_reweight_binds_the_coat_to_the_body_under_it()
        {
            Mesh source = ArbiterSetup.FindArbiterBody().GetComponent<ModelLocator>().modelTransform
                .GetComponentInChildren<SkinnedMeshRenderer>(true).sharedMesh;
            // The body's renderer must use the rerigged mesh itself.
            Assert.Equal(CoatReweight.reriggedMesh, source);
            int[] pieces = CoatReweight.Pieces;
            BoneWeight[] rerigged = CoatReweight.reriggedMesh.boneWeights, sprint = CoatReweight.sprintMesh.boneWeights,
                seated = CoatReweight.seatedMesh.boneWeights;
            Vector3[] vertices = CoatReweight.reriggedMesh.vertices;
            // IndexOf takes only the first coat vertex. Its nearest non-coat vertex with a nonzero
            // piece is the body under the coat.
            int coat = System.Array.IndexOf(pieces, CoatReweight.CoatPiece);
            int nearest = Enumerable.Range(0, pieces.Length).Where(v => pieces[v] != CoatReweight.CoatPiece && pieces[v] != 0)
                .OrderBy(v => (vertices[v] - vertices[coat]).sqrMagnitude).First();
            Assert.Equal(rerigged[nearest], rerigged[coat]);
            var under = rerigged[nearest];
            // The strongest of that vertex's four bone weights is picked. On a tie, the earlier
            // slot wins, because OrderByDescending is stable.
            int strongest = new[] { (under.weight0, under.boneIndex0), (under.weight1, under.boneIndex1), (under.weight2, under.boneIndex2), (under.weight3, under.boneIndex3) }
                .OrderByDescending(w => w.Item1).First().Item2;
            // In the sprint mesh the coat vertex is bound fully to that bone. In the seated mesh
            // it is bound fully to bone 0. Non-coat vertices keep their rerigged weights.
            Assert.Equal((strongest, 1f), (sprint[coat].boneIndex0, sprint[coat].weight0));
            Assert.Equal((0, 1f), (seated[coat].boneIndex0, seated[coat].weight0));
            Assert.Equal(rerigged[nearest], sprint[nearest]);
        }

        [Fact]
        public void Icons_missing_from_the_dll_log_and_give_nothing()
        {
            // The second array slot is passed as null along with the file name. Load must return
            // null for a name that isn't embedded and log which icon is missing.
            object[] args = { "Missing.png", null };
            Assert.Null(typeof(ReworkIcons).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args));
            Assert.Contains(Reported("log"), t => t.Contains("Icon missing from the DLL: Missing.png"));
        }

        [Fact]
        public void Only_her_kills_of_locked_enemies_burst()
        {
            SpawnArbiter();
            Run("ally Friend 0 0 8", "enemy Locked 0 0 10", "enemy Beside 3 0 10 5000");
            // The lock is applied and then the kill is credited to an ally, not the arbiter. The
            // enemy standing beside it must take no burst damage.
            Body("Locked").AddTimedBuff(RiskOfRuinaMod.Modules.Buffs.lockDebuff, 5f);
            Body("Locked").healthComponent.TakeDamage(new DamageInfo { attacker = Body("Friend").gameObject, damage = 1e9f });
            Run("wait 0.1");
            Assert.Empty(Hits("Beside"));
        }
    }

    /// <summary>A scepter mod whose item lacks the four-argument registration.</summary>
    [BepInPlugin(ScepterCompat.GUID, "WrongScepter", "0.0.1")]
    public class WrongScepter : BaseUnityPlugin { }

    /// <summary>
    /// Provides only a two-argument RegisterScepterSkill, so a lookup for the (SkillDef, string,
    /// SkillSlot, int) form finds nothing.
    /// </summary>
    public class AncientScepterItem
    {
        /// <summary>
        /// The static instance gives the lookup an item object to find.
        /// </summary>
        public static AncientScepterItem instance = new AncientScepterItem();

        public bool RegisterScepterSkill(SkillDef replacingSkill, string targetBodyName) => true;
    }
}

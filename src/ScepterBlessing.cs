/*
 * Makes a damage-free projectile from the small shockwave and uses it to spread random status
 * effects. CreatePrefab must run first to build and register the prefab. Fire then spawns it,
 * carrying the radius in its force field. On the server, Start rolls one effect for each body in
 * range. The buff and debuff pools are built on the first blessing and shared by every instance;
 * debuffs, DoTs, lock and fairy stacks are drawn from one combined roll.
 */
using System.Collections.Generic;
using EntityStates;
using R2API;
using RiskOfRuinaMod.Modules;
using RiskOfRuinaMod.Modules.Misc;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ArbiterRework
{
    // With the scepter, every living body inside the shockwave's radius is touched when
    // it goes off: members of the owner's team get one random buff, hostile teams get
    // one random debuff, DoT, lock or fairy stacks. Nothing here deals damage itself.
    public class ScepterBlessing : MonoBehaviour
    {
        /// <summary>
        /// Duration of every timed debuff and of every DoT except Fracture, which gets 3 s.
        /// </summary>
        internal const float DebuffDuration = 6f;
        /// <summary>
        /// Duration for ordinary buffs; NoCooldowns and ElephantArmorBoost use the shorter
        /// StrongBuffDuration.
        /// </summary>
        internal const float BuffDuration = 8f;
        internal const int FairyStacks = 3;

        /// <summary>
        /// Null until CreatePrefab succeeds; while it is null, Fire does nothing.
        /// </summary>
        internal static GameObject prefab;

        static BuffDef[] debuffs;
        static BuffDef[] buffs;
        /// <summary>
        /// Index-aligned with buffs: buffDurations[i] is the length for buffs[i], and both are
        /// filled in the same EnsurePools call.
        /// </summary>
        static float[] buffDurations;
        internal const float StrongBuffDuration = 5f;

        static readonly DotController.DotIndex[] dots =
        {
            DotController.DotIndex.Burn, DotController.DotIndex.Poison,
            DotController.DotIndex.Blight, DotController.DotIndex.Bleed, DotController.DotIndex.Fracture
        };

        internal static void CreatePrefab()
        {
            GameObject source = RiskOfRuinaMod.Modules.Projectiles.shockwaveSmallPrefab;
            // Without the small shockwave prefab there is nothing to clone, and prefab stays null.
            if (!source) return;

            prefab = PrefabAPI.InstantiateClone(source, "ArbiterScepterBlessing", true);
            // Removing the shockwave controller and the projectile clearing leaves ScepterBlessing
            // as the clone's only behaviour of its own.
            foreach (Component component in prefab.GetComponents<Component>())
                if (component is ArbiterShockwaveController || component is ShockwaveProjectileClear)
                    Object.DestroyImmediate(component);

            // The clone keeps none of the shockwave's child objects.
            for (int i = prefab.transform.childCount - 1; i >= 0; i--)
                Object.DestroyImmediate(prefab.transform.GetChild(i).gameObject);

            // Whether reused or added, the timer removes the object after 1 s; Start has applied
            // every effect long before that.
            DestroyOnTimer timer = prefab.GetComponent<DestroyOnTimer>() ?? prefab.AddComponent<DestroyOnTimer>();
            timer.duration = 1f;

            prefab.AddComponent<ScepterBlessing>();
            ReworkContent.projectilePrefabs.Add(prefab);
        }

        // A zero-damage projectile owned by the attacker; its Start applies the blessing
        // around its position.
        internal static void Fire(GameObject attacker, Vector3 position, float radius)
        {
            // A live attacker is required, because the owner is what Bless uses to tell allies
            // from enemies.
            if (!prefab || !attacker) return;
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = prefab,
                position = position,
                rotation = Quaternion.identity,
                owner = attacker,
                damage = 0f,
                force = radius,       // carried to Bless as the radius
                crit = false
            });
        }

        void Start()
        {
            // Only the server applies effects, so clients do nothing. An exception is logged
            // instead of leaving Start, and bodies already handled keep their effects.
            if (!NetworkServer.active) return;
            try { Bless(); }
            catch (System.Exception e) { ReworkPlugin.Log("Scepter blessing failed: " + e.Message); }
        }

        void Bless()
        {
            EnsurePools();

            ProjectileController controller = GetComponent<ProjectileController>();
            GameObject owner = controller ? controller.owner : null;
            if (!owner) return;   // no one to decide what counts as an enemy

            ProjectileDamage damage = GetComponent<ProjectileDamage>();
            // Worked: Fire with radius 60 stores force 60, giving radius 60 and radiusSqr 3600; a
            // missing or non-positive force falls back to 40 m.
            float radius = damage && damage.force > 0f ? damage.force : Values.shockwaveMaxRadius;
            float radiusSqr = radius * radius;   // no sqrt per candidate
            TeamIndex ownerTeam = TeamComponent.GetObjectTeam(owner);
            Vector3 origin = transform.position;

            // Only the owner's own team and the teams hostile to it are checked.
            for (TeamIndex team = TeamIndex.Neutral; team < TeamIndex.Count; team++)
            {
                bool ally = team == ownerTeam;
                // A team that is neither the owner's nor hostile to it is skipped entirely.
                bool enemy = !ally && TeamManager.IsTeamEnemy(ownerTeam, team);
                if (!ally && !enemy) continue;

                foreach (TeamComponent member in TeamComponent.GetTeamMembers(team))
                {
                    CharacterBody body = member ? member.body : null;
                    // Dead bodies and bodies without a health component are skipped; distance is
                    // measured from corePosition.
                    if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
                    if ((body.corePosition - origin).sqrMagnitude > radiusSqr) continue;

                    if (ally) GiveBuff(body);
                    else GiveDebuff(body, owner);
                }
            }
        }

        static void GiveBuff(CharacterBody body)
        {
            if (buffs.Length == 0) return;
            int roll = Random.Range(0, buffs.Length);   // per-target, not per-burst
            // Worked: with all nine buffs loaded, roll 7 gives NoCooldowns for 5 s, and roll 0
            // gives ArmorBoost for 8 s.
            body.AddTimedBuff(buffs[roll], buffDurations[roll]);
        }

        static void GiveDebuff(CharacterBody body, GameObject owner)
        {
            int count = debuffs.Length + dots.Length + 2;  // +1 Lock, +1 Fairy
            int roll = Random.Range(0, count);             // per-target, not per-burst

            // Worked with all seven debuffs loaded: count is 7 + 5 + 2 = 14. Rolls 0–6 are timed
            // debuffs; rolls 7–11 become dot indices 0–4 after subtracting 7; 12 becomes 0 for
            // lock, and 13 becomes the fairy stacks.
            if (roll < debuffs.Length)
            {
                body.AddTimedBuff(debuffs[roll], DebuffDuration);
                return;
            }
            roll -= debuffs.Length;

            if (roll < dots.Length)
            {
                GiveDot(body, owner, dots[roll]);
                return;
            }
            roll -= dots.Length;

            // When the lock debuff isn't loaded, the lock slot falls through to fairy, doubling
            // fairy's odds.
            if (roll == 0 && Buffs.lockDebuff) { GiveLock(body); return; }

            GiveFairy(body, owner);
        }

        static void GiveDot(CharacterBody body, GameObject owner, DotController.DotIndex index)
        {
            InflictDotInfo info = new InflictDotInfo
            {
                attackerObject = owner,
                victimObject = body.gameObject,
                dotIndex = index,
                duration = index == DotController.DotIndex.Fracture ? 3f : DebuffDuration,
                damageMultiplier = 1f
            };
            if (index == DotController.DotIndex.Burn)
            {
                CharacterBody attacker = owner.GetComponent<CharacterBody>();
                // For Burn, the info is passed by ref with the owner's inventory so it can be
                // changed before it is inflicted.
                if (attacker && attacker.inventory) StrengthenBurnUtils.CheckDotForUpgrade(attacker.inventory, ref info);
            }
            DotController.InflictDot(ref info);
        }

        // Each stack of lock resistance shortens the lock by a second; past four stacks,
        // or while already locked, nothing happens.
        static void GiveLock(CharacterBody body)
        {
            int stacks = Buffs.lockResistBuff ? body.GetBuffCount(Buffs.lockResistBuff) : 0;
            if (stacks > 4 || body.HasBuff(Buffs.lockDebuff)) return;

            // Worked: with 2 resist stacks the lock lasts 5 − 2 = 3 s; a body with exactly 4
            // stacks still gets a 1 s lock.
            float duration = 5f - stacks;
            // The final argument caps the lock debuff at one stack.
            body.AddTimedBuff(Buffs.lockDebuff, duration, 1);
            // Added with no duration, so each lock given here raises the count used for the next
            // one.
            if (Buffs.lockResistBuff) body.AddBuff(Buffs.lockResistBuff);

            // Chains overlay on the model, then the lock state.
            Transform visual = body.modelLocator ? body.modelLocator.modelTransform : null;
            Material chains = Asset.mainAssetBundle ? Asset.mainAssetBundle.LoadAsset<Material>("matChains") : null;
            // The overlay is added only when the chains material loads and the model has a
            // CharacterModel; its alpha eases from 1 to 0 over the lock's duration.
            if (visual && chains && visual.GetComponent<CharacterModel>())
            {
                TemporaryOverlayInstance overlay = TemporaryOverlayManager.AddOverlay(body.gameObject);
                overlay.duration = duration;
                overlay.alphaCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
                overlay.animateShaderAlpha = true;
                overlay.destroyComponentOnEnd = true;
                overlay.originalMaterial = chains;
                overlay.AddToCharacterModel(visual.GetComponent<CharacterModel>());
            }

            EntityStateMachine stateMachine = body.GetComponent<EntityStateMachine>();
            // The body's first EntityStateMachine is switched to LockState for the same duration.
            if (stateMachine) stateMachine.SetState(new LockState { duration = duration });

            // The lock effect matching the lock's duration.
            GameObject effect;
            // stacks is the count read before this lock's resist stack was added, so the effect
            // matches the duration: 0 gives the 5 s effect, 4 the 1 s effect.
            switch (stacks)
            {
                case 0: effect = Asset.lockEffect5s; break;
                case 1: effect = Asset.lockEffect4s; break;
                case 2: effect = Asset.lockEffect3s; break;
                case 3: effect = Asset.lockEffect2s; break;
                default: effect = Asset.lockEffect1s; break;
            }
            if (effect) EffectManager.SpawnEffect(effect, new EffectData { origin = body.corePosition, rotation = Quaternion.identity }, true);
        }

        // Zero-damage stacks of the fairy DoT.
        internal static void GiveFairy(CharacterBody body, GameObject owner)
        {
            // Three separate InflictDot calls add three stacks, each lasting 20 s; a
            // damageMultiplier of 0 keeps them from dealing damage of their own.
            for (int i = 0; i < FairyStacks; i++)
            {
                InflictDotInfo info = new InflictDotInfo
                {
                    attackerObject = owner,
                    victimObject = body.gameObject,
                    dotIndex = DoTCore.FairyIndex,
                    duration = 20f,
                    damageMultiplier = 0f
                };
                DotController.InflictDot(ref info);
            }
        }

        /// <summary>
        /// Drops null entries, so a pool shrinks to whatever buffs are loaded and can end up empty.
        /// </summary>
        static BuffDef[] Valid(params BuffDef[] list)
        {
            List<BuffDef> result = new List<BuffDef>();
            foreach (BuffDef def in list) if (def) result.Add(def);
            return result.ToArray();
        }

        static void EnsurePools()
        {
            // Built once: a non-null debuffs array marks both pools as ready, because buffs and
            // buffDurations are filled in the same call.
            if (debuffs != null) return;

            // Timed debuffs; any that are not loaded are skipped.
            debuffs = Valid(
                RoR2Content.Buffs.Cripple, RoR2Content.Buffs.Slow80, RoR2Content.Buffs.Weak,
                RoR2Content.Buffs.Pulverized, RoR2Content.Buffs.Entangle, RoR2Content.Buffs.DeathMark,
                DLC1Content.Buffs.Blinded);

            List<BuffDef> goodList = new List<BuffDef>();
            List<float> goodDurations = new List<float>();
            void Add(BuffDef def, float duration)
            {
                // An unloaded buff is skipped together with its duration, keeping the two lists
                // index-aligned.
                if (!def) return;
                goodList.Add(def);
                goodDurations.Add(duration);
            }
            Add(RoR2Content.Buffs.ArmorBoost, BuffDuration);
            Add(RoR2Content.Buffs.WarCryBuff, BuffDuration);
            Add(RoR2Content.Buffs.Energized, BuffDuration);
            Add(RoR2Content.Buffs.FullCrit, BuffDuration);
            Add(RoR2Content.Buffs.CloakSpeed, BuffDuration);
            Add(RoR2Content.Buffs.PowerBuff, BuffDuration);
            Add(RoR2Content.Buffs.LifeSteal, BuffDuration);
            Add(RoR2Content.Buffs.NoCooldowns, StrongBuffDuration);
            Add(RoR2Content.Buffs.ElephantArmorBoost, StrongBuffDuration);
            buffs = goodList.ToArray();
            buffDurations = goodDurations.ToArray();
        }
    }
}

// Stand-in for the game's CharacterBody: base stats, buffs with counts and timed stacks, stats recomputed
// by RecalculateStats through the On hook chain, and the body's sibling components.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public class CharacterBody : MonoBehaviour
    {
        public static event Action<CharacterBody> onBodyStartGlobal;

        private static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = new ReadOnlyCollection<CharacterBody>(instancesList);

        public string baseNameToken;
        public BodyIndex bodyIndex = BodyIndex.None;
        public uint skinIndex;
        public Transform coreTransform;
        public Transform aimOriginTransform;

        public float baseMaxHealth = 100f;
        public float baseRegen;
        public float baseDamage = 12f;
        public float baseAttackSpeed = 1f;
        public float baseMoveSpeed = 7f;
        public float baseJumpPower = 15f;
        public int baseJumpCount = 1;
        public float baseCrit = 1f;
        public float baseArmor;

        public float maxHealth { get; set; }
        public float regen { get; set; }
        public float damage { get; set; }
        public float attackSpeed { get; set; }
        public float moveSpeed { get; set; }
        public float jumpPower { get; set; }
        public float crit { get; set; }
        public float armor { get; set; }

        public float outOfCombatStopwatch;
        [NonSerialized]
        private float aimTimer;
        [NonSerialized]
        private bool sprinting;
        [NonSerialized]
        private readonly Dictionary<BuffDef, int> buffCounts = new Dictionary<BuffDef, int>();
        // Gain order, so listings are stable.
        [NonSerialized]
        private readonly List<BuffDef> activeBuffs = new List<BuffDef>();
        [NonSerialized]
        private readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();

        private class TimedBuff
        {
            public BuffDef buffDef;
            public float timer;
        }

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public Inventory inventory => GetComponent<Inventory>();

        public TeamIndex teamIndex => teamComponent ? teamComponent.teamIndex : TeamIndex.None;
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;

        // The bottom of a CapsuleCollider on the body object, else the body's position.
        public Vector3 footPosition
        {
            get
            {
                CapsuleCollider capsule = GetComponent<CapsuleCollider>();
                if (!capsule) return transform.position;
                return transform.position + Vector3.up * ((capsule.center.y - capsule.height * 0.5f) * transform.lossyScale.y);
            }
        }

        public bool isSprinting
        {
            get => sprinting;
            set
            {
                if (sprinting == value) return;
                sprinting = value;
                RecalculateStats();
            }
        }

        // Stand-in listing: the buffs held now, in the order they were gained.
        public IReadOnlyList<BuffDef> activeBuffDefs => activeBuffs;

        private void Awake() => RecalculateStats();

        private void Start()
        {
            RecalculateStats();
            onBodyStartGlobal?.Invoke(this);
        }

        private void OnEnable()
        {
            if (!instancesList.Contains(this)) instancesList.Add(this);
        }

        private void OnDisable() => instancesList.Remove(this);

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            outOfCombatStopwatch += dt;
            aimTimer = Mathf.Max(0f, aimTimer - dt);

            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                if (i >= timedBuffs.Count) continue;
                TimedBuff timed = timedBuffs[i];
                timed.timer -= dt;
                if (timed.timer <= 0f)
                {
                    timedBuffs.RemoveAt(i);
                    RemoveBuff(timed.buffDef);
                }
            }
        }

        public void SetAimTimer(float duration) => aimTimer = duration;

        public bool RollCrit() => crit >= 100f || (crit > 0f && UnityEngine.Random.Range(0f, 100f) < crit);

        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public int GetBuffCount(BuffDef buffDef) =>
            buffDef != null && buffCounts.TryGetValue(buffDef, out int count) ? count : 0;

        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef) SetBuffCount(buffDef, GetBuffCount(buffDef) + 1);
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (buffDef) SetBuffCount(buffDef, GetBuffCount(buffDef) - 1);
        }

        // Sets the count (a buff that cannot stack holds at most one) and recalculates the stats.
        public void SetBuffCount(BuffDef buffDef, int count)
        {
            if (!buffDef) return;
            count = Mathf.Clamp(count, 0, buffDef.canStack ? int.MaxValue : 1);
            int old = GetBuffCount(buffDef);
            if (old == count) return;

            if (count == 0)
            {
                buffCounts.Remove(buffDef);
                activeBuffs.Remove(buffDef);
            }
            else
            {
                if (old == 0) activeBuffs.Add(buffDef);
                buffCounts[buffDef] = count;
            }
            EngineLoop.Report("buff", name + (count > old ? " gained " : " lost ") + buffDef.name + " (" + count + ")");
            RecalculateStats();
        }

        // A stackable buff gains a stack with its own timer; one that cannot stack has its timer refreshed.
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef) return;
            if (!buffDef.canStack)
            {
                TimedBuff timed = timedBuffs.Find(t => t.buffDef == buffDef);
                if (timed != null)
                {
                    timed.timer = Mathf.Max(timed.timer, duration);
                    if (!HasBuff(buffDef)) AddBuff(buffDef);
                    return;
                }
            }
            timedBuffs.Add(new TimedBuff { buffDef = buffDef, timer = duration });
            AddBuff(buffDef);
        }

        // At maxStacks the shortest timer is refreshed instead.
        public void AddTimedBuff(BuffDef buffDef, float duration, int maxStacks)
        {
            if (!buffDef) return;
            if (GetBuffCount(buffDef) < maxStacks)
            {
                AddTimedBuff(buffDef, duration);
                return;
            }
            TimedBuff shortest = null;
            foreach (TimedBuff timed in timedBuffs)
                if (timed.buffDef == buffDef && (shortest == null || timed.timer < shortest.timer)) shortest = timed;
            if (shortest != null) shortest.timer = duration;
        }

        // Runs the On.RoR2.CharacterBody.RecalculateStats hook chain around the plain computation.
        public void RecalculateStats()
        {
            float oldMaxHealth = maxHealth;
            global::On.RoR2.CharacterBody.Invoke(this);
            HealthComponent health = healthComponent;
            if (health) health.OnMaxHealthChanged(oldMaxHealth);
        }

        /// <summary>
        /// The game's stat computation also applies the items in the inventory. This stub never
        /// reads the inventory and uses only the base stats and the buffs listed below.
        /// </summary>
        internal void RecalculateStatsCore()
        {
            float damageBonus = 0f, attackSpeedBonus = 0f, moveBonus = 0f, moveReduction = 0f, armorBonus = 0f, critBonus = 0f;

            // Vanilla buffs with stat effects (values of this stand-in's own).
            if (HasBuff(RoR2Content.Buffs.ArmorBoost)) armorBonus += 100f;
            if (HasBuff(RoR2Content.Buffs.ElephantArmorBoost)) armorBonus += 500f;
            if (HasBuff(RoR2Content.Buffs.WarCryBuff)) { attackSpeedBonus += 0.5f; moveBonus += 0.3f; }
            if (HasBuff(RoR2Content.Buffs.Energized)) attackSpeedBonus += 0.7f;
            if (HasBuff(RoR2Content.Buffs.FullCrit)) critBonus += 100f;
            if (HasBuff(RoR2Content.Buffs.CloakSpeed)) moveBonus += 0.4f;
            if (HasBuff(RoR2Content.Buffs.PowerBuff)) damageBonus += 0.5f;
            if (HasBuff(RoR2Content.Buffs.Cripple)) { armorBonus -= 20f; moveReduction += 0.5f; }
            if (HasBuff(RoR2Content.Buffs.Slow80)) moveReduction += 0.8f;
            if (HasBuff(RoR2Content.Buffs.Weak)) { armorBonus -= 30f; damageBonus -= 0.4f; moveReduction += 0.4f; }
            armorBonus -= 60f * GetBuffCount(RoR2Content.Buffs.Pulverized);

            maxHealth = baseMaxHealth;
            regen = baseRegen;
            damage = baseDamage * Mathf.Max(0f, 1f + damageBonus);
            attackSpeed = baseAttackSpeed * (1f + attackSpeedBonus);
            float speed = baseMoveSpeed * (1f + moveBonus) * Mathf.Max(0f, 1f - moveReduction);
            if (sprinting) speed *= 1.45f;
            moveSpeed = HasBuff(RoR2Content.Buffs.Entangle) ? 0f : speed;
            jumpPower = baseJumpPower;
            crit = baseCrit + critBonus;
            armor = baseArmor + armorBonus;
        }
    }
}

namespace On.RoR2
{
    // Stand-in for the hook assembly's On.RoR2.CharacterBody: the last hook added is the outermost, and
    // the innermost orig is the plain stat computation.
    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);

        private static readonly System.Collections.Generic.List<hook_RecalculateStats> hooks =
            new System.Collections.Generic.List<hook_RecalculateStats>();

        public static event hook_RecalculateStats RecalculateStats
        {
            add { if (value != null) hooks.Add(value); }
            remove { hooks.Remove(value); }
        }

        internal static void Invoke(global::RoR2.CharacterBody self)
        {
            orig_RecalculateStats chain = body => body.RecalculateStatsCore();
            foreach (hook_RecalculateStats hook in hooks.ToArray())
            {
                orig_RecalculateStats inner = chain;
                chain = body => hook(inner, body);
            }
            chain(self);
        }
    }
}

// Stand-in for the game's HealthComponent and hurt boxes: health and barrier, armor reduction, invincibility,
// damage and death reports, the global death event and the body's death behaviour.
using System;
using UnityEngine;

namespace RoR2
{
    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public float shield;
        public float barrier;
        public bool godMode;

        [NonSerialized]
        private bool dead;
        [NonSerialized]
        private CharacterBody cachedBody;

        public CharacterBody body => cachedBody ? cachedBody : (cachedBody = GetComponent<CharacterBody>());

        public bool alive => !dead && health > 0f;
        public float fullHealth => body ? body.maxHealth : 100f;
        public float fullShield => 0f;
        public float fullBarrier => fullHealth + fullShield;
        public float combinedHealth => health + shield + barrier;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;

        private void Awake()
        {
            health = fullHealth;
        }

        // Called after each stat recalculation: a full body stays full, a raise adds the difference.
        internal void OnMaxHealthChanged(float oldFullHealth)
        {
            if (dead) return;
            float full = fullHealth;
            if (health >= oldFullHealth - 0.001f) health = full;
            else if (full > oldFullHealth) health += full - oldFullHealth;
            health = Mathf.Min(health, full);
        }

        private void FixedUpdate()
        {
            if (!alive) return;
            float dt = Time.fixedDeltaTime;
            // Barrier decays by a thirtieth of its maximum each second.
            if (barrier > 0f) barrier = Mathf.Max(0f, barrier - fullBarrier / 30f * dt);
            float regen = body ? body.regen : 0f;
            if (regen > 0f && health < fullHealth) health = Mathf.Min(fullHealth, health + regen * dt);
        }

        public void AddBarrier(float value)
        {
            if (!alive || value <= 0f) return;
            barrier = Mathf.Min(barrier + value, fullBarrier);
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (damageInfo == null || !alive) return;
            CharacterBody victimBody = body;
            string victimName = name;
            string attackerName = damageInfo.attacker ? damageInfo.attacker.name : "world";

            if (godMode || (victimBody && victimBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility)))
            {
                damageInfo.rejected = true;
                EngineLoop.Report("damage", attackerName + " hit " + victimName + ": blocked (invincible)");
                return;
            }

            float amount = damageInfo.damage;
            if (damageInfo.crit) amount *= 2f;
            if (!damageInfo.damageType.HasFlag(DamageType.BypassArmor))
            {
                float armor = victimBody ? victimBody.armor : 0f;
                amount *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            }
            amount = Mathf.Max(0f, amount);

            float before = combinedHealth;
            float remaining = amount;
            if (barrier > 0f)
            {
                float absorbed = Mathf.Min(barrier, remaining);
                barrier -= absorbed;
                remaining -= absorbed;
            }
            health -= remaining;
            if (damageInfo.damageType.HasFlag(DamageType.NonLethal) && health < 1f) health = 1f;

            if (victimBody) victimBody.outOfCombatStopwatch = 0f;
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            if (attackerBody) attackerBody.outOfCombatStopwatch = 0f;

            EngineLoop.Report("damage", attackerName + " hit " + victimName + " for " + amount.ToString("F1")
                + (damageInfo.crit ? " (crit)" : "") + ", " + Mathf.Max(0f, health).ToString("F1") + " hp left"
                + (barrier > 0f ? ", barrier " + barrier.ToString("F1") : ""));

            ApplyForce(damageInfo.force);

            DamageReport report = new DamageReport(damageInfo, this, amount, before);
            if (health > 0f && damageInfo.damageType.HasFlag(DamageType.Stun1s))
            {
                SetStateOnHurt.SetStunOnObject(gameObject, 1f);
            }
            GlobalEventManager.RaiseDamageDealt(report);

            if (health <= 0f && !dead)
            {
                health = 0f;
                dead = true;
                EngineLoop.Report("death", victimName + " killed by " + attackerName);
                GlobalEventManager.RaiseDeath(report);
                CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
                if (death) death.OnDeath();
            }
        }

        private void ApplyForce(Vector3 force)
        {
            if (force.sqrMagnitude <= 0f) return;
            CharacterMotor motor = body ? body.characterMotor : GetComponent<CharacterMotor>();
            if (motor)
            {
                motor.ApplyForce(force);
                return;
            }
            Rigidbody rigidbody = GetComponent<Rigidbody>();
            if (rigidbody && !rigidbody.isKinematic) rigidbody.velocity += force / Mathf.Max(0.01f, rigidbody.mass);
        }

        /// <summary>Kills the body outright (lethal damage that ignores armor and invincibility).</summary>
        public void Suicide(GameObject killerOverride = null)
        {
            if (!alive) return;
            CharacterBody victimBody = body;
            int invincible = victimBody ? victimBody.GetBuffCount(RoR2Content.Buffs.HiddenInvincibility) : 0;
            if (invincible > 0) victimBody.SetBuffCount(RoR2Content.Buffs.HiddenInvincibility, 0);
            TakeDamage(new DamageInfo
            {
                attacker = killerOverride,
                damage = combinedHealth + 1f,
                position = transform.position,
                damageType = DamageType.BypassArmor,
                procCoefficient = 0f
            });
        }
    }

    public class HurtBox : MonoBehaviour
    {
        [SerializeField]
        private HealthComponent _healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye;
        public bool isSniperTarget;
        public short indexInGroup = -1;

        /// <summary>Set by the body's builder; found in the parents when unset.</summary>
        public HealthComponent healthComponent
        {
            get => _healthComponent ? _healthComponent : (_healthComponent = GetComponentInParent<HealthComponent>());
            set => _healthComponent = value;
        }

        public Collider collider => GetComponent<Collider>();

        public TeamIndex teamIndex
        {
            get
            {
                HealthComponent health = healthComponent;
                return health ? TeamComponent.GetObjectTeam(health.gameObject) : TeamIndex.None;
            }
        }
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }
}

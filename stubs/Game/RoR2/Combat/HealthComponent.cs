// Stand-in for the game's HealthComponent and hurt boxes: health and barrier, armor reduction, invincibility,
// damage and death reports, the global death event and the body's death behaviour.
using System;
using UnityEngine;

namespace RoR2
{
    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public float barrier;

        [NonSerialized]
        private bool dead;

        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => !dead && health > 0f;
        public float fullHealth => body ? body.maxHealth : 100f;
        public float fullBarrier => fullHealth;

        private void Awake() => health = fullHealth;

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

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (damageInfo == null || !alive) return;
            CharacterBody victimBody = body;
            string attackerName = damageInfo.attacker ? damageInfo.attacker.name : "world";

            if (victimBody && victimBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                EngineLoop.Report("damage", attackerName + " hit " + name + ": blocked (invincible)");
                return;
            }

            float amount = damageInfo.damage;
            if (damageInfo.crit) amount *= 2f;
            float armor = victimBody ? victimBody.armor : 0f;
            amount = Mathf.Max(0f, amount * (armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor)));

            // Only barrier soaks damage before health. This stub has no shield, which the game's
            // HealthComponent also spends, so fullBarrier here is simply fullHealth.
            float absorbed = Mathf.Min(barrier, amount);
            barrier -= absorbed;
            health -= amount - absorbed;

            if (victimBody) victimBody.outOfCombatStopwatch = 0f;
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            if (attackerBody) attackerBody.outOfCombatStopwatch = 0f;

            EngineLoop.Report("damage", attackerName + " hit " + name + " for " + amount.ToString("F1")
                + (damageInfo.crit ? " (crit)" : "") + ", " + Mathf.Max(0f, health).ToString("F1") + " hp left"
                + (barrier > 0f ? ", barrier " + barrier.ToString("F1") : ""));

            ApplyForce(damageInfo.force);

            if (health > 0f && damageInfo.damageType.HasFlag(DamageType.Stun1s))
            {
                SetStateOnHurt stun = GetComponent<SetStateOnHurt>();
                if (stun) stun.SetStun(1f);
            }

            if (health <= 0f && !dead)
            {
                health = 0f;
                dead = true;
                EngineLoop.Report("death", name + " killed by " + attackerName);
                GlobalEventManager.RaiseDeath(new DamageReport(damageInfo, this));
                CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
                if (death) death.OnDeath();
            }
        }

        private void ApplyForce(Vector3 force)
        {
            if (force.sqrMagnitude <= 0f) return;
            CharacterMotor motor = GetComponent<CharacterMotor>();
            if (motor)
            {
                motor.ApplyForce(force);
                return;
            }
            Rigidbody rigidbody = GetComponent<Rigidbody>();
            if (rigidbody && !rigidbody.isKinematic) rigidbody.velocity += force / Mathf.Max(0.01f, rigidbody.mass);
        }
    }

    public class HurtBox : MonoBehaviour
    {
        [SerializeField]
        private HealthComponent _healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye;
        public short indexInGroup = -1;

        // Set by the body's builder; found in the parents when unset.
        public HealthComponent healthComponent
        {
            get => _healthComponent ? _healthComponent : (_healthComponent = GetComponentInParent<HealthComponent>());
            set => _healthComponent = value;
        }

        public TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }
}

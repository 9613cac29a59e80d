// Stand-in for the Risk of Ruina mod's Shockwave: a single cast that blasts everything around her and
// leaves the large shockwave zone; the scepter version is bigger and leaves the scepter zone.
using EntityStates;
using RiskOfRuinaMod.Modules;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace RiskOfRuinaMod.SkillStates
{
    public class ShockwaveState : BaseSkillState
    {
        private const float BaseDuration = 1f;
        private const float FireFraction = 0.4f;

        private float duration;
        private bool hasFired;

        protected virtual float DamageCoefficient => 10f;
        protected virtual float Radius => 40f;
        protected virtual GameObject ZonePrefab => Projectiles.shockwaveLargePrefab;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = BaseDuration / Mathf.Max(0.1f, attackSpeedStat);
            StartAimMode(duration + 0.5f);
            PlayAnimation("Gesture, Override", "CastShockwave", "Shockwave.playbackRate", duration * FireFraction);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!hasFired && fixedAge >= duration * FireFraction)
            {
                Fire();
            }
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Fire()
        {
            hasFired = true;
            Util.PlaySound("Play_Binah_Shockwave", gameObject);
            if (!isAuthority)
            {
                return;
            }
            bool crit = RollCrit();
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = transform.position,
                radius = Radius,
                baseDamage = DamageCoefficient * damageStat,
                baseForce = 2000f,
                procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.None,
                crit = crit,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageType = new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Special)
            }.Fire();
            if (ZonePrefab)
            {
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = ZonePrefab,
                    position = transform.position,
                    rotation = Quaternion.identity,
                    owner = gameObject,
                    damage = damageStat,
                    force = 0f,
                    crit = crit
                });
            }
        }

        public override void OnExit()
        {
            if (!outer.destroying)
            {
                PlayAnimation("Gesture, Override", "CastShockwaveEnd", "Shockwave.playbackRate", 0.8f);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    public class ScepterShockwaveState : ShockwaveState
    {
        protected override float DamageCoefficient => 20f;
        protected override float Radius => 60f;
        protected override GameObject ZonePrefab => Projectiles.shockwaveScepterPrefab;
    }
}

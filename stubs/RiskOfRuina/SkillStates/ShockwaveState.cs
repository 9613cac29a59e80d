// Stand-in for the Risk of Ruina mod's Shockwave: a single cast that blasts everything around her and
// leaves the large shockwave zone; the scepter version is bigger and leaves the scepter zone.
using RiskOfRuinaMod.Modules;
using RiskOfRuinaMod.SkillStates.BaseStates;
using RoR2;
using UnityEngine;

namespace RiskOfRuinaMod.SkillStates
{
    public class ShockwaveState : BaseCastState
    {
        public ShockwaveState() : base(1f, 0.4f, "CastShockwave", "Shockwave.playbackRate", "Play_Binah_Shockwave")
        {
        }

        protected virtual float DamageCoefficient => 10f;
        protected virtual float Radius => 40f;
        protected virtual GameObject ZonePrefab => Projectiles.shockwaveLargePrefab;

        protected override void Fire()
        {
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
                falloffModel = BlastAttack.FalloffModel.None,
                crit = crit,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageType = new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Special)
            }.Fire();
            FireProjectile(ZonePrefab, transform.position, crit);
        }

        public override void OnExit()
        {
            if (!outer.destroying)
            {
                PlayAnimation("Gesture, Override", "CastShockwaveEnd", "Shockwave.playbackRate", 0.8f);
            }
            base.OnExit();
        }
    }

    public class ScepterShockwaveState : ShockwaveState
    {
        protected override float DamageCoefficient => 20f;
        protected override float Radius => 60f;
        protected override GameObject ZonePrefab => Projectiles.shockwaveScepterPrefab;
    }
}

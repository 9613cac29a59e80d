// Stand-in for the Risk of Ruina mod's spell casts (Lock, Pillar, Shockwave): a gesture scaled by attack
// speed, then at a fraction of it the sound and, on the authority, the spell; at the end the main state.
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace RiskOfRuinaMod.SkillStates.BaseStates
{
    public abstract class BaseCastState : BaseSkillState
    {
        private readonly float baseDuration, fireFraction;
        private readonly string animation, playbackRate, sound;
        private float duration;
        private bool hasFired;

        protected BaseCastState(float baseDuration, float fireFraction, string animation, string playbackRate, string sound)
        {
            this.baseDuration = baseDuration;
            this.fireFraction = fireFraction;
            this.animation = animation;
            this.playbackRate = playbackRate;
            this.sound = sound;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / Mathf.Max(0.1f, attackSpeedStat);
            StartAimMode(duration + 1f);
            PlayAnimation("Gesture, Override", animation, playbackRate, duration);
            TryFire();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            TryFire();
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void TryFire()
        {
            if (!hasFired && fixedAge >= duration * fireFraction)
            {
                hasFired = true;
                Util.PlaySound(sound, gameObject);
                if (isAuthority)
                {
                    Fire();
                }
            }
        }

        protected abstract void Fire();

        protected void FireProjectile(GameObject prefab, Vector3 position, bool crit)
        {
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = prefab,
                position = position,
                owner = gameObject,
                damage = damageStat,
                crit = crit
            });
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}

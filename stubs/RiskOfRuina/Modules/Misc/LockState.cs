// Stand-in for the Risk of Ruina mod's Lock state: the body is held where it was for the duration, then
// returns to its main state.
using EntityStates;
using RoR2;
using UnityEngine;

namespace RiskOfRuinaMod.Modules.Misc
{
    public class LockState : BaseState
    {
        public float duration = 1f;

        private Vector3 lockedPosition;

        /// <summary>Locks a body: the Lock debuff for 5 s less a second per resist stack (none past four or while
        /// already Locked), a resist stack, the lock state on its body machine and the matching effect.</summary>
        internal static bool Apply(CharacterBody target)
        {
            if (!target || !Buffs.lockDebuff || !target.healthComponent || !target.healthComponent.alive)
            {
                return false;
            }
            int stacks = target.GetBuffCount(Buffs.lockResistBuff);
            if (stacks > 4 || target.HasBuff(Buffs.lockDebuff))
            {
                return false;
            }
            float lockDuration = 5f - stacks;
            target.AddTimedBuff(Buffs.lockDebuff, lockDuration, 1);
            target.AddBuff(Buffs.lockResistBuff);

            EntityStateMachine machine = EntityStateMachine.FindByCustomName(target.gameObject, "Body")
                ?? target.GetComponent<EntityStateMachine>();
            if (machine)
            {
                machine.SetState(new LockState { duration = lockDuration });
            }
            GameObject effect = Asset.LockEffect(stacks);
            if (effect)
            {
                EffectManager.SpawnEffect(effect, new EffectData { origin = target.corePosition, rotation = Quaternion.identity }, true);
            }
            return true;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            lockedPosition = transform.position;
            Hold();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Hold()
        {
            transform.position = lockedPosition;
            if (characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
                characterMotor.rootMotion = Vector3.zero;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}

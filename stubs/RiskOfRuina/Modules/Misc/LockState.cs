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

        // The Lock debuff for 5 s less a second per resist stack (none past four or while already Locked), a
        // resist stack, the lock state on its body machine and the matching effect.
        internal static void Apply(CharacterBody target)
        {
            int stacks = target.GetBuffCount(Buffs.lockResistBuff);
            if (!target.healthComponent.alive || stacks > 4 || target.HasBuff(Buffs.lockDebuff))
            {
                return;
            }
            float lockDuration = 5f - stacks;
            target.AddTimedBuff(Buffs.lockDebuff, lockDuration, 1);
            target.AddBuff(Buffs.lockResistBuff);

            EntityStateMachine.FindByCustomName(target.gameObject, "Body")?.SetState(new LockState { duration = lockDuration });
            GameObject[] effects = { Asset.lockEffect5s, Asset.lockEffect4s, Asset.lockEffect3s, Asset.lockEffect2s, Asset.lockEffect1s };
            EffectManager.SpawnEffect(effects[Mathf.Min(stacks, 4)], new EffectData { origin = target.corePosition, rotation = Quaternion.identity }, true);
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

// Stand-in for the game's SetStateOnHurt: a stun puts the body's "Body" state machine into StunState.
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        public void SetStun(float duration)
        {
            HealthComponent health = GetComponent<HealthComponent>();
            if (health && !health.alive) return;
            // Without targetStateMachine this stub stuns the "Body" machine; the game's
            // SetStateOnHurt then stuns nothing.
            EntityStateMachine machine = targetStateMachine ? targetStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!machine) return;
            machine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Pain);
            foreach (EntityStateMachine idle in idleStateMachine)
                if (idle) idle.SetNextState(new Idle());
        }
    }
}

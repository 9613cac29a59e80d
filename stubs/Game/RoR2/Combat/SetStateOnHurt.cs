// Stand-in for the game's SetStateOnHurt: a stun puts the body's "Body" state machine into StunState.
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeStunned = true;
        public bool canBeHitStunned = true;
        public bool canBeFrozen = true;
        public float hitThreshold = 0.1f;

        public void SetStun(float duration)
        {
            if (!canBeStunned) return;
            HealthComponent health = GetComponent<HealthComponent>();
            if (health && !health.alive) return;
            EntityStateMachine machine = targetStateMachine ? targetStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!machine) return;
            machine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Pain);
            foreach (EntityStateMachine idle in idleStateMachine)
                if (idle) idle.SetNextState(new Idle());
        }

        /// <summary>Stuns the object through its SetStateOnHurt; an object without one is not stunned.</summary>
        public static void SetStunOnObject(GameObject target, float duration)
        {
            SetStateOnHurt component = target ? target.GetComponent<SetStateOnHurt>() : null;
            if (component) component.SetStun(duration);
        }
    }
}

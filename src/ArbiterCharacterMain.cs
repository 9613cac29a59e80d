/*
 * Main body state that adds hovering to the inherited jump. Each jump check first looks at Tea
 * Time: while she is seated, jumping does nothing and any active hover is ended. Otherwise the
 * base jump runs, and then, on the authority only, the "Jet" state machine is moved into JetpackOn
 * while jump is held in the air during a fall, and back to Idle when that stops. Leaving this
 * state also ends any hover, so it cannot outlast the main state.
 */
using EntityStates;
using EntityStates.Mage;
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    // Extends GenericCharacterMain's jump without copying its movement code, so it cannot drift
    // out of sync with the inherited one.
    public class ArbiterCharacterMain : GenericCharacterMain
    {
        private EntityStateMachine jetStateMachine;

        public override void OnEnter()
        {
            base.OnEnter();
            // Null when the body has no state machine named "Jet", in which case hovering is
            // skipped.
            jetStateMachine = EntityStateMachine.FindByCustomName(gameObject, "Jet");
        }

        public override void ProcessJump()
        {
            // Seated at Tea Time, the jump does nothing at all and any hover is stopped.
            if (TeaTime.IsSeated(base.characterBody))
            {
                // Only the authority changes the Jet machine's state.
                if (base.isAuthority && jetStateMachine && jetStateMachine.state is JetpackOn)
                {
                    jetStateMachine.SetNextState(new Idle());
                }
                return;
            }

            base.ProcessJump();

            if (!jetStateMachine || !base.hasCharacterMotor || !base.hasInputBank || !base.isAuthority)
            {
                return;
            }

            // Hovering only begins on the way down. Holding jump through a jump leaves velocity.y
            // above zero while rising, so nothing happens until the apex, when it turns negative
            // and the hover starts.
            bool shouldJetpack = base.inputBank.jump.down && !base.characterMotor.isGrounded && base.characterMotor.velocity.y < 0f;
            bool isJetpacking = jetStateMachine.state is JetpackOn;

            // The state is set only on a change, so JetpackOn is not re-entered every frame.
            if (shouldJetpack && !isJetpacking)
            {
                jetStateMachine.SetNextState(new JetpackOn());
                return;
            }

            // Releasing jump, landing or velocity.y reaching zero or above all drop the hover back
            // to Idle.
            if (!shouldJetpack && isJetpacking)
            {
                jetStateMachine.SetNextState(new Idle());
            }
        }

        public override void OnExit()
        {
            // Ends any hover before the main state leaves, so it does not keep running on its own.
            if (base.isAuthority && jetStateMachine && jetStateMachine.state is JetpackOn)
            {
                jetStateMachine.SetNextState(new Idle());
            }
            base.OnExit();
        }
    }
}

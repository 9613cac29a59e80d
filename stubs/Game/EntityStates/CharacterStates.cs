// Stand-in for the game's stock character states: the main state that reads the input bank (movement, jump,
// sprint, skill buttons), Idle, the stun and death states, and the Artificer's JetpackOn hover.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class Idle : EntityState
    {
    }

    public class GenericCharacterMain : BaseState
    {
        private bool jumpInputReceived;
        private bool sprintWasDown;

        public override void OnEnter()
        {
            base.OnEnter();
            // A sprint held from before this state keeps going; it is not started again by the old press.
            sprintWasDown = inputBank && inputBank.sprint.down;
        }

        public override void OnExit()
        {
            // Walking stops with the main state; the next state moves the body itself.
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            Vector3 moveVector = inputBank ? inputBank.moveVector : Vector3.zero;
            jumpInputReceived = inputBank && inputBank.jump.justPressed;
            bool sprint = inputBank && inputBank.sprint.down;
            if (characterMotor) characterMotor.moveDirection = moveVector;
            if (characterDirection) characterDirection.moveVector = moveVector;
            ProcessJump();
            // Sprinting starts when sprint is pressed and lasts while it is held; a skill that cancels
            // sprinting ends it until the next press.
            if (characterBody && !sprint) characterBody.isSprinting = false;
            else if (characterBody && !sprintWasDown) characterBody.isSprinting = true;
            sprintWasDown = sprint;

            if (!inputBank || !skillLocator) return;
            HandleSkill(skillLocator.primary, inputBank.skill1);
            HandleSkill(skillLocator.secondary, inputBank.skill2);
            HandleSkill(skillLocator.utility, inputBank.skill3);
            HandleSkill(skillLocator.special, inputBank.skill4);
        }

        /// <summary>Jump pressed while grounded launches the body at its jump power.</summary>
        public virtual void ProcessJump()
        {
            if (!hasCharacterMotor || !hasInputBank || !jumpInputReceived || !characterMotor.isGrounded) return;
            characterMotor.Jump();
            jumpInputReceived = false;
        }

        private static void HandleSkill(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (skill && button.down) skill.ExecuteIfReady();
        }
    }

    public class StunState : BaseState
    {
        public float stunDuration = 0.35f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (characterBody) characterBody.isSprinting = false;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Held in place: no steering while it lasts.
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (isAuthority && fixedAge >= stunDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

    /// <summary>Held like a stun that never ends; the dead body stays 2 s before it is removed.</summary>
    public class GenericCharacterDeath : StunState
    {
        public override void OnEnter()
        {
            stunDuration = float.PositiveInfinity;
            base.OnEnter();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= 2f && gameObject) Object.Destroy(gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}

namespace EntityStates.Mage
{
    /// <summary>Shows the model's "JetOn" child while it runs and holds the fall to the hover speed.</summary>
    public class JetpackOn : BaseState
    {
        public static float hoverVelocity = 1.5f;

        private Transform jetOnEffect;

        public override void OnEnter()
        {
            base.OnEnter();
            jetOnEffect = FindModelChild("JetOn");
            if (jetOnEffect) jetOnEffect.gameObject.SetActive(true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && characterMotor)
            {
                Vector3 velocity = characterMotor.velocity;
                velocity.y = Mathf.Max(velocity.y, -hoverVelocity);
                characterMotor.velocity = velocity;
            }
        }

        public override void OnExit()
        {
            if (jetOnEffect) jetOnEffect.gameObject.SetActive(false);
            base.OnExit();
        }
    }
}

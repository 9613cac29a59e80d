// Stand-in for the game's InputBankTest: a body's buttons, move vector and aim.
using UnityEngine;

namespace RoR2
{
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;

            public bool justPressed => down && !wasDown;
            public bool justReleased => !down && wasDown;

            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public ButtonState skill1;
        public ButtonState skill2;
        public ButtonState skill3;
        public ButtonState skill4;
        public ButtonState jump;
        public ButtonState sprint;
        public ButtonState interact;
        public ButtonState activateEquipment;
        public ButtonState ping;
        public Vector3 moveVector;

        [SerializeField]
        private Vector3 _aimDirection;

        /// <summary>Normalised; the body's forward until something aims.</summary>
        public Vector3 aimDirection
        {
            get
            {
                if (_aimDirection.sqrMagnitude > 0f) return _aimDirection;
                CharacterDirection direction = GetComponent<CharacterDirection>();
                return direction ? direction.forward : transform.forward;
            }
            set => _aimDirection = value.sqrMagnitude > 0f ? value.normalized : Vector3.zero;
        }

        [SerializeField]
        private Vector3 _cameraAimDirection;

        /// <summary>Follows aimDirection unless set separately.</summary>
        public Vector3 cameraAimDirection
        {
            get => _cameraAimDirection.sqrMagnitude > 0f ? _cameraAimDirection : aimDirection;
            set => _cameraAimDirection = value.sqrMagnitude > 0f ? value.normalized : Vector3.zero;
        }

        public Vector3 aimOrigin
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body ? body.aimOrigin : transform.position;
            }
        }

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);

        // After each frame a held or released button stops being "just" pressed or released.
        private void LateUpdate()
        {
            skill1.PushState(skill1.down);
            skill2.PushState(skill2.down);
            skill3.PushState(skill3.down);
            skill4.PushState(skill4.down);
            jump.PushState(jump.down);
            sprint.PushState(sprint.down);
            interact.PushState(interact.down);
            activateEquipment.PushState(activateEquipment.down);
            ping.PushState(ping.down);
        }
    }
}

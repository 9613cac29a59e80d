// Stand-in for the game's InputBankTest: a body's buttons, move vector and aim.
using UnityEngine;

namespace RoR2
{
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            private bool wasDown;

            public bool justPressed => down && !wasDown;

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
        public Vector3 moveVector;

        [SerializeField]
        private Vector3 _aimDirection;

        // Normalised; the body's forward until something aims.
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

        public Vector3 cameraAimDirection => aimDirection;

        public Vector3 aimOrigin
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body ? body.aimOrigin : transform.position;
            }
        }

        // After each frame a held or released button stops being just pressed.
        private void LateUpdate()
        {
            skill1.PushState(skill1.down);
            skill2.PushState(skill2.down);
            skill3.PushState(skill3.down);
            skill4.PushState(skill4.down);
            jump.PushState(jump.down);
            sprint.PushState(sprint.down);
        }
    }
}

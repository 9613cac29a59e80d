// Stand-in for the game's entity states: the state base classes run by an EntityStateMachine, the interrupt
// priorities and the serializable state type that skill defs and machines name their states with.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }

    /// <summary>A state type kept by its assembly-qualified name, so prefab copies carry it as a string.</summary>
    [Serializable]
    public struct SerializableEntityStateType
    {
        private static readonly Dictionary<string, Type> known = new Dictionary<string, Type>();

        [SerializeField]
        private string _typeName;

        public SerializableEntityStateType(Type stateType)
        {
            _typeName = null;
            if (stateType == null || !typeof(EntityState).IsAssignableFrom(stateType)) return;
            _typeName = stateType.AssemblyQualifiedName;
            lock (known) known[_typeName] = stateType;
        }

        public Type stateType
        {
            get
            {
                string name = _typeName;
                if (string.IsNullOrEmpty(name)) return null;
                lock (known)
                {
                    // Plug-in assemblies loaded from files are not always found by name; look through the loaded ones.
                    if (!known.TryGetValue(name, out Type type) && (type = Type.GetType(name, false) ?? AppDomain.CurrentDomain
                        .GetAssemblies().Select(a => a.GetType(name.Split(',')[0].Trim(), false)).FirstOrDefault(t => t != null)) != null)
                        known[name] = type;
                    return type;
                }
            }
        }
    }

    public class EntityState
    {
        public EntityStateMachine outer;

        public float fixedAge { get; set; }

        protected GameObject gameObject => outer ? outer.gameObject : null;
        protected Transform transform => outer ? outer.transform : null;
        // This process is the server and every body's authority.
        protected bool isAuthority => outer;

        protected CharacterBody characterBody => outer ? outer.commonComponents.characterBody : null;
        protected CharacterMotor characterMotor => outer ? outer.commonComponents.characterMotor : null;
        protected CharacterDirection characterDirection => outer ? outer.commonComponents.characterDirection : null;
        protected InputBankTest inputBank => outer ? outer.commonComponents.inputBank : null;
        protected ModelLocator modelLocator => outer ? outer.commonComponents.modelLocator : null;
        protected SkillLocator skillLocator => outer ? outer.commonComponents.skillLocator : null;
        protected TeamComponent teamComponent => outer ? outer.commonComponents.teamComponent : null;
        protected CameraTargetParams cameraTargetParams => outer ? outer.commonComponents.cameraTargetParams : null;

        protected bool hasCharacterMotor => characterMotor;
        protected bool hasInputBank => inputBank;

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public virtual void OnSerialize(NetworkWriter writer)
        {
        }

        public virtual void OnDeserialize(NetworkReader reader)
        {
        }

        protected T GetComponent<T>() => outer ? outer.GetComponent<T>() : default;

        protected Transform FindModelChild(string childName)
        {
            ChildLocator locator = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<ChildLocator>() : null;
            return locator ? locator.FindChild(childName) : null;
        }

        protected Ray GetAimRay()
        {
            if (inputBank) return new Ray(inputBank.aimOrigin, inputBank.aimDirection);
            return new Ray(transform.position, transform.forward);
        }

        /// <summary>The rate parameter is set so a one-second clip lasts the given duration.</summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
            Animator animator = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<Animator>() : null;
            if (!animator) return;
            // A duration of 0.5 sets the rate to 2, and a duration of zero or less leaves it at 1.
            // The game instead reads the clip's real length after starting it and sets the rate to
            // that length over the duration.
            if (!string.IsNullOrEmpty(playbackRateParam)) animator.SetFloat(playbackRateParam, duration > 0f ? 1f / duration : 1f);
            animator.Play(animationStateName, animator.GetLayerIndex(layerName));
        }

        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            // crossfadeDuration is ignored in this stub: the state starts at once through
            // PlayAnimation, where the game blends into it over that many seconds.
            PlayAnimation(layerName, animationStateName, playbackRateParam, duration);
        }
    }

    public class BaseState : EntityState
    {
        protected float damageStat;
        protected float attackSpeedStat = 1f;
        protected float moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (body)
            {
                damageStat = body.damage;
                attackSpeedStat = body.attackSpeed;
                moveSpeedStat = body.moveSpeed;
            }
        }

        protected bool RollCrit() => characterBody && characterBody.RollCrit();

        public TeamIndex GetTeam() => TeamComponent.GetObjectTeam(gameObject);

        protected void SmallHop(CharacterMotor motor, float verticalVelocity)
        {
            if (!motor) return;
            motor.Motor.ForceUnground();
            Vector3 velocity = motor.velocity;
            velocity.y = Mathf.Max(velocity.y, verticalVelocity);
            motor.velocity = velocity;
        }

        // Nothing is drawn, so the camera kick has nothing to move.
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
        }

        protected void StartAimMode(float duration)
        {
            if (characterBody) characterBody.SetAimTimer(duration);
        }
    }

    public class BaseSkillState : BaseState
    {
    }
}

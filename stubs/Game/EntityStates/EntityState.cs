// Stand-in for the game's entity states: the state base classes run by an EntityStateMachine, the interrupt
// priorities and the serializable state type that skill defs and machines name their states with.
using System;
using System.Collections.Generic;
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
            this.stateType = stateType;
        }

        public Type stateType
        {
            get => Resolve(_typeName);
            set
            {
                if (value == null || !typeof(EntityState).IsAssignableFrom(value))
                {
                    _typeName = null;
                    return;
                }
                _typeName = value.AssemblyQualifiedName;
                lock (known) known[_typeName] = value;
            }
        }

        private static Type Resolve(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (known)
            {
                if (known.TryGetValue(name, out Type type)) return type;
            }
            Type found = Type.GetType(name, false);
            if (found == null)
            {
                // Plug-in assemblies loaded from files are not always found by name; look through the loaded ones.
                string simple = name.Split(',')[0].Trim();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    found = assembly.GetType(simple, false);
                    if (found != null) break;
                }
            }
            if (found != null)
            {
                lock (known) known[name] = found;
            }
            return found;
        }

        public override string ToString() => stateType != null ? stateType.Name : "(none)";
    }

    public class EntityState
    {
        public EntityStateMachine outer;

        public float fixedAge { get; set; }
        public float age { get; set; }

        protected GameObject gameObject => outer ? outer.gameObject : null;
        protected Transform transform => outer ? outer.transform : null;
        // This process is the server and every body's authority.
        protected bool isAuthority => outer;

        protected CharacterBody characterBody => outer ? outer.commonComponents.characterBody : null;
        protected CharacterMotor characterMotor => outer ? outer.commonComponents.characterMotor : null;
        protected CharacterDirection characterDirection => outer ? outer.commonComponents.characterDirection : null;
        protected InputBankTest inputBank => outer ? outer.commonComponents.inputBank : null;
        protected HealthComponent healthComponent => outer ? outer.commonComponents.healthComponent : null;
        protected ModelLocator modelLocator => outer ? outer.commonComponents.modelLocator : null;
        protected SkillLocator skillLocator => outer ? outer.commonComponents.skillLocator : null;
        protected TeamComponent teamComponent => outer ? outer.commonComponents.teamComponent : null;
        protected CameraTargetParams cameraTargetParams => outer ? outer.commonComponents.cameraTargetParams : null;
        protected Rigidbody rigidbody => outer ? outer.commonComponents.rigidbody : null;

        protected bool hasCharacterBody => characterBody;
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

        public virtual void Update()
        {
            age += Time.deltaTime;
        }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public virtual void OnSerialize(NetworkWriter writer)
        {
        }

        public virtual void OnDeserialize(NetworkReader reader)
        {
        }

        protected T GetComponent<T>() => outer ? outer.GetComponent<T>() : default;

        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;

        protected Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }

        protected ChildLocator GetModelChildLocator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<ChildLocator>() : null;
        }

        protected Transform FindModelChild(string childName)
        {
            ChildLocator locator = GetModelChildLocator();
            return locator ? locator.FindChild(childName) : null;
        }

        protected Ray GetAimRay()
        {
            if (inputBank) return new Ray(inputBank.aimOrigin, inputBank.aimDirection);
            return new Ray(transform.position, transform.forward);
        }

        protected void PlayAnimation(string layerName, string animationStateName)
        {
            Animator animator = GetModelAnimator();
            if (animator) animator.Play(animationStateName, animator.GetLayerIndex(layerName));
        }

        /// <summary>The rate parameter is set so a one-second clip lasts the given duration.</summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
            Animator animator = GetModelAnimator();
            if (!animator) return;
            if (!string.IsNullOrEmpty(playbackRateParam)) animator.SetFloat(playbackRateParam, duration > 0f ? 1f / duration : 1f);
            animator.Play(animationStateName, animator.GetLayerIndex(layerName));
        }

        protected void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            PlayAnimation(layerName, animationStateName);
        }

        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            PlayAnimation(layerName, animationStateName, playbackRateParam, duration);
        }

        public override string ToString() => GetType().Name;
    }

    public class BaseState : EntityState
    {
        protected float damageStat;
        protected float attackSpeedStat = 1f;
        protected float moveSpeedStat;
        protected float critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (body)
            {
                damageStat = body.damage;
                attackSpeedStat = body.attackSpeed;
                moveSpeedStat = body.moveSpeed;
                critStat = body.crit;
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

        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
            if (cameraTargetParams) cameraTargetParams.AddRecoil(verticalMin, verticalMax, horizontalMin, horizontalMax);
        }

        protected void StartAimMode(float duration = 2f)
        {
            if (characterBody) characterBody.SetAimTimer(duration);
        }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot { get; set; }

        /// <summary>True while the button of the slot that activated this state is held.</summary>
        protected bool IsKeyDownAuthority()
        {
            if (!isAuthority || !inputBank || !skillLocator || !activatorSkillSlot) return false;
            switch (skillLocator.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary: return inputBank.skill1.down;
                case SkillSlot.Secondary: return inputBank.skill2.down;
                case SkillSlot.Utility: return inputBank.skill3.down;
                case SkillSlot.Special: return inputBank.skill4.down;
                default: return false;
            }
        }
    }
}

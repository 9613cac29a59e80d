// Stand-in for the game's entity state machines: a component that runs one EntityState at a time, takes a
// queued next state at the next fixed step, honours interrupt priorities and falls back to its main state;
// plus the networked machine list, the death behaviour and the state configuration asset.
using System;
using EntityStates;
using HG.GeneralSerializer;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        /// <summary>The components a state reads, gathered once when the machine wakes.</summary>
        public struct CommonComponentCache
        {
            public CharacterBody characterBody;
            public CharacterMotor characterMotor;
            public CharacterDirection characterDirection;
            public InputBankTest inputBank;
            public ModelLocator modelLocator;
            public SkillLocator skillLocator;
            public TeamComponent teamComponent;
            public CameraTargetParams cameraTargetParams;

            public CommonComponentCache(GameObject gameObject)
            {
                characterBody = gameObject.GetComponent<CharacterBody>();
                characterMotor = gameObject.GetComponent<CharacterMotor>();
                characterDirection = gameObject.GetComponent<CharacterDirection>();
                inputBank = gameObject.GetComponent<InputBankTest>();
                modelLocator = gameObject.GetComponent<ModelLocator>();
                skillLocator = gameObject.GetComponent<SkillLocator>();
                teamComponent = gameObject.GetComponent<TeamComponent>();
                cameraTargetParams = gameObject.GetComponent<CameraTargetParams>();
            }
        }

        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        [NonSerialized]
        public EntityState state;
        [NonSerialized]
        public EntityState nextState;
        [NonSerialized]
        public bool destroying;
        [NonSerialized]
        public CommonComponentCache commonComponents;

        private void Awake()
        {
            commonComponents = new CommonComponentCache(gameObject);
        }

        private void Start()
        {
            if (state != null || nextState != null) return;
            Type initial = initialStateType.stateType ?? mainStateType.stateType;
            if (initial != null) SetState(EntityStateCatalog.InstantiateState(initial));
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void OnDestroy()
        {
            destroying = true;
            if (state != null)
            {
                EntityState leaving = state;
                state = null;
                leaving.OnExit();
            }
        }

        /// <summary>Queues a state; it is entered at the start of the next fixed step.</summary>
        public void SetNextState(EntityState newNextState)
        {
            if (newNextState == null) return;
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain()
        {
            Type main = mainStateType.stateType;
            SetNextState(main != null ? EntityStateCatalog.InstantiateState(main) : new Idle());
        }

        /// <summary>True when a state of the given priority may replace the current (or queued) one.</summary>
        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState current = nextState ?? state;
            return current == null || current.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        /// <summary>Leaves the current state and enters the new one at once.</summary>
        public void SetState(EntityState newState)
        {
            if (newState == null) return;
            newState.outer = this;
            // The leaving state still sees what comes next while it exits.
            nextState = newState;
            EntityState leaving = state;
            leaving?.OnExit();
            nextState = null;
            state = newState;
            EngineLoop.Report("state", gameObject.name + "/" + (string.IsNullOrEmpty(customName) ? "Machine" : customName)
                + " entered " + newState.GetType().Name);
            newState.OnEnter();
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject) return null;
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
                if (machine && string.Equals(machine.customName, customName, StringComparison.Ordinal)) return machine;
            return null;
        }
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = Array.Empty<EntityStateMachine>();
    }

    /// <summary>On death the death machine enters the death state and the listed machines go idle.</summary>
    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
        public EntityStateMachine[] idleStateMachine = Array.Empty<EntityStateMachine>();

        public void OnDeath()
        {
            if (deathStateMachine)
            {
                Type type = deathState.stateType ?? typeof(GenericCharacterDeath);
                deathStateMachine.SetNextState(EntityStateCatalog.InstantiateState(type));
            }
            if (idleStateMachine == null) return;
            foreach (EntityStateMachine machine in idleStateMachine)
                if (machine) machine.SetNextState(new Idle());
        }
    }

    /// <summary>Serialized field values for one state type, as the game keeps them in its asset database.</summary>
    public class EntityStateConfiguration : ScriptableObject
    {
        public SerializedFieldCollection serializedFieldsCollection;
    }
}

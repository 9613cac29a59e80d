// Stand-in for the game's skills: skill defs and families, the GenericSkill slot that keeps stock and
// recharge and enters its def's state on the named machine, the skill locator and the viewables tree.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = Array.Empty<string>();
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign = true;
        public bool beginSkillCooldownOnSkillEnd;
        public bool isCombatSkill = true;
        public bool cancelSprintingOnActivation = true;
        public bool canceledFromSprinting;
        public bool forceSprintDuringState;
        public bool mustKeyPress;
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = Array.Empty<Variant>();
        public uint defaultVariantIndex;

        public SkillDef defaultSkillDef =>
            variants != null && defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null;
    }
}

namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }

    public enum SkillOverridePriority
    {
        Default,
        Loadout,
        Upgrade,
        Replacement,
        Contextual,
        Network
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
        public string nameToken;
    }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public readonly bool isFolder;
            public readonly Node parent;

            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name;
                this.isFolder = isFolder;
                this.parent = parent;
            }
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public string keywordToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        public GenericSkill GetSkill(SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }

        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (!skill) return SkillSlot.None;
            if (skill == primary) return SkillSlot.Primary;
            if (skill == secondary) return SkillSlot.Secondary;
            if (skill == utility) return SkillSlot.Utility;
            if (skill == special) return SkillSlot.Special;
            return SkillSlot.None;
        }
    }

    /// <summary>One skill slot: the family's chosen def (or an override), its stock and its recharge.</summary>
    public class GenericSkill : MonoBehaviour
    {
        private struct Override
        {
            public object source;
            public SkillDef skillDef;
            public SkillOverridePriority priority;
        }

        public SkillFamily _skillFamily;
        public string skillName;

        [NonSerialized]
        public int stock;
        [NonSerialized]
        public float rechargeStopwatch;

        [NonSerialized]
        private SkillDef currentBaseSkill;
        [NonSerialized]
        private SkillDef currentSkillDef;
        [NonSerialized]
        private readonly List<Override> overrides = new List<Override>();
        [NonSerialized]
        private EntityState activeState;
        [NonSerialized]
        private EntityStateMachine activeMachine;
        [NonSerialized]
        private CharacterBody cachedBody;

        public SkillFamily skillFamily
        {
            get => _skillFamily;
            set => _skillFamily = value;
        }

        public SkillDef baseSkill => currentBaseSkill;
        public SkillDef skillDef => currentSkillDef;
        public string skillNameToken => currentSkillDef ? currentSkillDef.skillNameToken : null;
        public CharacterBody characterBody => cachedBody ? cachedBody : (cachedBody = GetComponent<CharacterBody>());
        public int maxStock => currentSkillDef ? currentSkillDef.baseMaxStock : 0;
        public float baseRechargeInterval => currentSkillDef ? Mathf.Max(0f, currentSkillDef.baseRechargeInterval) : 0f;
        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, baseRechargeInterval - rechargeStopwatch);
        public EntityStateMachine stateMachine =>
            currentSkillDef ? EntityStateMachine.FindByCustomName(gameObject, currentSkillDef.activationStateMachineName) : null;

        private void Awake()
        {
            if (!currentBaseSkill && _skillFamily) SetBaseSkill(_skillFamily.defaultSkillDef);
        }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            currentBaseSkill = newSkillDef;
            Refresh();
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            for (int i = 0; i < overrides.Count; i++)
                if (overrides[i].source == source && overrides[i].skillDef == skillDef && overrides[i].priority == priority) return;
            overrides.Add(new Override { source = source, skillDef = skillDef, priority = priority });
            Refresh();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.RemoveAll(o => o.source == source && o.skillDef == skillDef && o.priority == priority);
            Refresh();
        }

        /// <summary>The current def is the last-added override of the highest priority, else the base skill.</summary>
        private void Refresh()
        {
            SkillDef chosen = currentBaseSkill;
            SkillOverridePriority best = SkillOverridePriority.Default;
            bool found = false;
            foreach (Override o in overrides)
            {
                if (!o.skillDef || (found && o.priority < best)) continue;
                chosen = o.skillDef;
                best = o.priority;
                found = true;
            }
            if (chosen == currentSkillDef) return;
            currentSkillDef = chosen;
            activeState = null;
            activeMachine = null;
            rechargeStopwatch = 0f;
            if (currentSkillDef && currentSkillDef.fullRestockOnAssign) stock = maxStock;
            else stock = Mathf.Min(stock, maxStock);
        }

        public bool IsReady()
        {
            SkillDef def = currentSkillDef;
            if (!def || stock < def.requiredStock) return false;
            if (def.mustKeyPress && !ButtonJustPressed()) return false;
            return true;
        }

        private bool ButtonJustPressed()
        {
            InputBankTest input = GetComponent<InputBankTest>();
            SkillLocator locator = GetComponent<SkillLocator>();
            if (!input || !locator) return true;
            switch (locator.FindSkillSlot(this))
            {
                case SkillSlot.Primary: return input.skill1.justPressed;
                case SkillSlot.Secondary: return input.skill2.justPressed;
                case SkillSlot.Utility: return input.skill3.justPressed;
                case SkillSlot.Special: return input.skill4.justPressed;
                default: return true;
            }
        }

        /// <summary>Runs through the On.RoR2.GenericSkill.ExecuteIfReady hook chain.</summary>
        public bool ExecuteIfReady() => On.RoR2.GenericSkill.InvokeExecuteIfReady(this);

        internal bool ExecuteIfReadyCore()
        {
            SkillDef def = currentSkillDef;
            if (!IsReady()) return false;
            EntityStateMachine machine = stateMachine;
            if (!machine || !machine.CanInterruptState(def.interruptPriority)) return false;
            Type type = def.activationState.stateType;
            if (type == null) return false;

            EntityState newState = EntityStateCatalog.InstantiateState(type);
            if (newState == null) return false;
            if (newState is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            machine.SetInterruptState(newState, def.interruptPriority);

            stock -= def.stockToConsume;
            if (def.resetCooldownTimerOnUse) rechargeStopwatch = 0f;
            if (def.cancelSprintingOnActivation && characterBody) characterBody.isSprinting = false;
            if (def.beginSkillCooldownOnSkillEnd)
            {
                activeState = newState;
                activeMachine = machine;
            }
            EngineLoop.Report("skill", gameObject.name + " used " + (def.skillNameToken ?? def.name)
                + " (stock " + stock + "/" + maxStock + ")");
            return true;
        }

        private void FixedUpdate()
        {
            SkillDef def = currentSkillDef;
            if (!def) return;
            if (activeState != null)
            {
                // The recharge waits while the activation state is queued or running.
                if (activeMachine && (activeMachine.state == activeState || activeMachine.nextState == activeState)) return;
                activeState = null;
                activeMachine = null;
            }
            if (stock >= maxStock || def.rechargeStock <= 0)
            {
                rechargeStopwatch = 0f;
                return;
            }
            rechargeStopwatch += Time.fixedDeltaTime;
            float interval = baseRechargeInterval;
            while (stock < maxStock && rechargeStopwatch >= interval)
            {
                rechargeStopwatch -= interval;
                stock = Mathf.Min(stock + def.rechargeStock, maxStock);
                if (interval <= 0f) break;
            }
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }
    }
}

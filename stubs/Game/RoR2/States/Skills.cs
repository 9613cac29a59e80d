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
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = Array.Empty<Variant>();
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

    public static class ViewablesCatalog
    {
        // Nothing browses the tree here, so a node keeps nothing.
        public class Node
        {
            public Node(string name, bool isFolder, Node parent = null)
            {
            }
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;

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
    }

    /// <summary>One skill slot: the family's chosen def (or an override), its stock and its recharge.</summary>
    public class GenericSkill : MonoBehaviour
    {
        public SkillFamily _skillFamily;
        public string skillName;

        [NonSerialized]
        public int stock;
        [NonSerialized]
        private float rechargeStopwatch;
        [NonSerialized]
        private SkillDef currentBaseSkill;
        [NonSerialized]
        private SkillDef currentSkillDef;
        [NonSerialized]
        private readonly List<(object source, SkillDef skillDef, SkillOverridePriority priority)> overrides =
            new List<(object source, SkillDef skillDef, SkillOverridePriority priority)>();
        [NonSerialized]
        private EntityState activeState;
        [NonSerialized]
        private EntityStateMachine activeMachine;

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef baseSkill => currentBaseSkill;
        public SkillDef skillDef => currentSkillDef;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        /// <summary>
        /// Max stock is only the def's baseMaxStock here; the game's slot also adds bonus stock
        /// granted by the character body.
        /// </summary>
        public int maxStock => currentSkillDef ? currentSkillDef.baseMaxStock : 0;

        private void Awake()
        {
            if (!currentBaseSkill && _skillFamily && _skillFamily.variants.Length > 0) SetBaseSkill(_skillFamily.variants[0].skillDef);
        }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            currentBaseSkill = newSkillDef;
            Refresh();
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            if (overrides.Contains((source, skillDef, priority))) return;
            overrides.Add((source, skillDef, priority));
            Refresh();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.Remove((source, skillDef, priority));
            Refresh();
        }

        /// <summary>The current def is the last-added override of the highest priority, else the base skill.</summary>
        private void Refresh()
        {
            SkillDef chosen = currentBaseSkill;
            SkillOverridePriority best = SkillOverridePriority.Default;
            bool found = false;
            foreach (var o in overrides)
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

        private bool ButtonJustPressed()
        {
            InputBankTest input = GetComponent<InputBankTest>();
            SkillLocator locator = GetComponent<SkillLocator>();
            if (!input || !locator) return true;
            if (this == locator.primary) return input.skill1.justPressed;
            if (this == locator.secondary) return input.skill2.justPressed;
            if (this == locator.utility) return input.skill3.justPressed;
            if (this == locator.special) return input.skill4.justPressed;
            return true;
        }

        /// <summary>Runs through the On.RoR2.GenericSkill.ExecuteIfReady hook chain.</summary>
        public bool ExecuteIfReady() => On.RoR2.GenericSkill.InvokeExecuteIfReady(this);

        internal bool ExecuteIfReadyCore()
        {
            SkillDef def = currentSkillDef;
            if (!def || stock < def.requiredStock || (def.mustKeyPress && !ButtonJustPressed())) return false;
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, def.activationStateMachineName);
            if (!machine || !machine.CanInterruptState(def.interruptPriority)) return false;
            EntityState newState = EntityStateCatalog.InstantiateState(def.activationState.stateType);
            if (newState == null) return false;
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
            // The def's base interval is used unscaled, while the game's slot applies the body's
            // cooldown scaling and reductions to it.
            float interval = Mathf.Max(0f, def.baseRechargeInterval);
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

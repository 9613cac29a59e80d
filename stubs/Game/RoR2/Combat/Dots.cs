// Stand-in for the game's damage-over-time system: DoT definitions (vanilla ones and those registered
// through R2API.DotAPI), a DotController per victim whose stacks tick damage each interval and whose buff
// count follows the stacks, and the Burn upgrade check.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace RoR2
{
    public struct InflictDotInfo
    {
        public GameObject victimObject;
        public GameObject attackerObject;
        public DotController.DotIndex dotIndex;
        public float duration;
        public float damageMultiplier;
    }

    public class DotController : MonoBehaviour
    {
        public enum DotIndex
        {
            None = -1,
            Bleed,
            Burn,
            Poison,
            Blight,
            Fracture,
            StrongerBurn
        }

        // Custom DoTs registered through DotAPI take the indices after the vanilla ones.
        private const int vanillaCount = (int)DotIndex.StrongerBurn + 1;

        public class DotDef
        {
            public float interval;
            public float damageCoefficient;
            public DamageColorIndex damageColorIndex;
            public BuffDef associatedBuff;
        }

        public class DotStack
        {
            public DotIndex dotIndex;
            public GameObject attackerObject;
            public float timer;
            // Per tick: the attacker's damage × coefficient × multiplier at infliction.
            public float damage;
        }

        private static readonly List<DotDef> dotDefs = new List<DotDef>
        {
            new DotDef { interval = 0.25f, damageCoefficient = 0.2f, damageColorIndex = DamageColorIndex.Bleed, associatedBuff = RoR2Content.Buffs.Bleeding },
            new DotDef { interval = 0.2f, damageCoefficient = 0.1f, damageColorIndex = DamageColorIndex.Item, associatedBuff = RoR2Content.Buffs.OnFire },
            new DotDef { interval = 0.333f, damageCoefficient = 0.1f, damageColorIndex = DamageColorIndex.Poison, associatedBuff = RoR2Content.Buffs.Poisoned },
            new DotDef { interval = 0.333f, damageCoefficient = 0.2f, damageColorIndex = DamageColorIndex.Poison, associatedBuff = RoR2Content.Buffs.Blight },
            new DotDef { interval = 3f, damageCoefficient = 4f, damageColorIndex = DamageColorIndex.Void, associatedBuff = DLC1Content.Buffs.Fracture },
            new DotDef { interval = 0.2f, damageCoefficient = 0.3f, damageColorIndex = DamageColorIndex.Item, associatedBuff = DLC1Content.Buffs.StrongerBurn },
        };

        [NonSerialized]
        public readonly List<DotStack> dotStackList = new List<DotStack>();
        [NonSerialized]
        private readonly Dictionary<DotIndex, float> tickTimers = new Dictionary<DotIndex, float>();

        public static DotDef GetDotDef(DotIndex dotIndex) =>
            dotIndex >= 0 && (int)dotIndex < dotDefs.Count ? dotDefs[(int)dotIndex] : null;

        internal static DotIndex RegisterDotDef(DotDef def)
        {
            dotDefs.Add(def);
            return (DotIndex)(dotDefs.Count - 1);
        }

        // Stand-in: the vanilla enum name, else the associated buff's name.
        public static string GetDotName(DotIndex dotIndex)
        {
            if (dotIndex >= 0 && (int)dotIndex < vanillaCount) return dotIndex.ToString();
            DotDef def = GetDotDef(dotIndex);
            return def != null && def.associatedBuff ? def.associatedBuff.name : "Dot" + (int)dotIndex;
        }

        private int GetStackCount(DotIndex dotIndex) => dotStackList.FindAll(s => s.dotIndex == dotIndex).Count;

        /// <summary>
        /// This stub has no check that the server is running, unlike the game, which inflicts DoTs
        /// only on the server.
        /// </summary>
        public static void InflictDot(ref InflictDotInfo info)
        {
            GameObject victim = info.victimObject;
            DotDef def = GetDotDef(info.dotIndex);
            if (!victim || def == null || info.duration <= 0f) return;
            HealthComponent health = victim.GetComponent<HealthComponent>();
            if (!health || !health.alive) return;

            DotController controller = victim.GetComponent<DotController>();
            if (!controller) controller = victim.AddComponent<DotController>();
            controller.AddDot(info, def);
        }

        private void AddDot(InflictDotInfo info, DotDef def)
        {
            CharacterBody attackerBody = info.attackerObject ? info.attackerObject.GetComponent<CharacterBody>() : null;
            dotStackList.Add(new DotStack
            {
                dotIndex = info.dotIndex,
                attackerObject = info.attackerObject,
                timer = info.duration,
                damage = (attackerBody ? attackerBody.damage : 0f) * def.damageCoefficient * info.damageMultiplier
            });
            if (!tickTimers.ContainsKey(info.dotIndex)) tickTimers[info.dotIndex] = def.interval;

            EngineLoop.Report("dot", (info.attackerObject ? info.attackerObject.name : "world") + " inflicted "
                + GetDotName(info.dotIndex) + " on " + name + ": " + GetStackCount(info.dotIndex) + " stacks, " + info.duration.ToString("F1") + " s");
            SyncBuff(info.dotIndex, def);
        }

        private void SyncBuff(DotIndex dotIndex, DotDef def)
        {
            CharacterBody body = GetComponent<CharacterBody>();
            if (body && def.associatedBuff) body.SetBuffCount(def.associatedBuff, GetStackCount(dotIndex));
        }

        private void FixedUpdate()
        {
            if (dotStackList.Count == 0) return;
            float dt = Time.fixedDeltaTime;
            HealthComponent health = GetComponent<HealthComponent>();

            for (DotIndex index = 0; (int)index < dotDefs.Count; index++)
            {
                if (!tickTimers.TryGetValue(index, out float timer)) continue;
                DotDef def = dotDefs[(int)index];
                timer -= dt;
                if (timer > 0f)
                {
                    tickTimers[index] = timer;
                    continue;
                }
                tickTimers[index] = timer + def.interval;

                // Each tick spends one interval of every stack; a stack that runs out still deals its last tick.
                float total = 0f;
                GameObject attacker = null;
                bool expired = false;
                for (int i = dotStackList.Count - 1; i >= 0; i--)
                {
                    DotStack stack = dotStackList[i];
                    if (stack.dotIndex != index) continue;
                    total += stack.damage;
                    if (!attacker && stack.attackerObject) attacker = stack.attackerObject;
                    stack.timer -= def.interval;
                    if (stack.timer <= 0f)
                    {
                        dotStackList.RemoveAt(i);
                        expired = true;
                    }
                }
                int left = GetStackCount(index);
                if (left == 0) tickTimers.Remove(index);

                if (total > 0f && health && health.alive)
                {
                    CharacterBody body = GetComponent<CharacterBody>();
                    health.TakeDamage(new DamageInfo
                    {
                        attacker = attacker,
                        inflictor = attacker,
                        damage = total,
                        procCoefficient = 0f,
                        position = body ? body.corePosition : transform.position,
                        damageType = new DamageTypeCombo(DamageType.DoT, DamageTypeExtended.Generic, DamageSource.DOT),
                        damageColorIndex = def.damageColorIndex
                    });
                }
                if (expired)
                {
                    EngineLoop.Report("dot", GetDotName(index) + " on " + name + ": " + left + " stacks left");
                    SyncBuff(index, def);
                }
            }
        }
    }

    public static class StrengthenBurnUtils
    {
        // Plain rule: Burn becomes StrongerBurn, with its damage raised, while the inventory holds StrengthenBurn.
        public static void CheckDotForUpgrade(Inventory inventory, ref InflictDotInfo dotInfo)
        {
            if (dotInfo.dotIndex != DotController.DotIndex.Burn || !inventory) return;
            int count = inventory.GetItemCount(DLC1Content.Items.StrengthenBurn);
            if (count <= 0) return;
            dotInfo.dotIndex = DotController.DotIndex.StrongerBurn;
            dotInfo.damageMultiplier *= 1f + 3f * count;
        }
    }
}

namespace R2API
{
    // Stand-in for R2API's DotAPI: registers custom DoT definitions after the vanilla ones.
    public static class DotAPI
    {
        public static DotController.DotIndex RegisterDotDef(float interval, float damageCoefficient,
            DamageColorIndex colorIndex, BuffDef associatedBuff = null)
        {
            DotController.DotIndex index = DotController.RegisterDotDef(new DotController.DotDef
            {
                interval = interval,
                damageCoefficient = damageCoefficient,
                damageColorIndex = colorIndex,
                associatedBuff = associatedBuff
            });
            EngineLoop.Report("info", "DoT " + DotController.GetDotName(index) + " registered as index " + (int)index);
            return index;
        }
    }
}

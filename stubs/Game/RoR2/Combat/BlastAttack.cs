// Stand-in for the game's area attacks: BlastAttack hits the living bodies of other teams whose hurt boxes
// are inside its radius; SphereSearch gathers hurt boxes on a layer around a point and filters them.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Fire returns nothing in this stub, while the game's BlastAttack.Fire returns a result that
    /// describes what it hit.
    /// </summary>
    public class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            Linear
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public float procCoefficient = 1f;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        // The attacker is never hit under either filtering.
        public AttackerFiltering attackerFiltering;

        public void Fire()
        {
            HealthComponent attackerHealth = attacker ? attacker.GetComponent<HealthComponent>() : null;
            var hits = new List<(HurtBox box, HealthComponent health, float distance)>();
            foreach (Collider collider in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox box = collider ? collider.GetComponent<HurtBox>() : null;
                HealthComponent health = box ? box.healthComponent : null;
                if (!health || !health.alive || health == attackerHealth
                    || !TeamManager.IsTeamEnemy(teamIndex, TeamComponent.GetObjectTeam(health.gameObject))) continue;

                Bounds bounds = collider.bounds;
                float distance = Vector3.Distance(position, Vector3.Max(bounds.min, Vector3.Min(bounds.max, position)));
                int existing = hits.FindIndex(h => h.health == health);
                if (existing < 0) hits.Add((box, health, distance));
                else if (distance < hits[existing].distance) hits[existing] = (box, health, distance);
            }

            foreach (var hit in hits)
            {
                if (!hit.health || !hit.health.alive) continue;
                float falloff = falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(hit.distance / Mathf.Max(radius, 0.0001f)) : 1f;
                Vector3 toTarget = hit.box.transform.position - position;
                Vector3 direction = toTarget.sqrMagnitude > 1e-6f ? toTarget.normalized : Vector3.up;
                hit.health.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    procCoefficient = procCoefficient,
                    position = hit.box.transform.position,
                    force = direction * (baseForce * falloff) + bonusForce,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex
                });
            }
        }
    }

    public class SphereSearch
    {
        private struct Candidate
        {
            public HurtBox hurtBox;
            public float distanceSqr;
        }

        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;

        private readonly List<Candidate> candidates = new List<Candidate>();

        public SphereSearch RefreshCandidates()
        {
            candidates.Clear();
            foreach (Collider collider in Physics.OverlapSphere(origin, radius, mask, queryTriggerInteraction))
            {
                if (collider) candidates.Add(new Candidate
                {
                    hurtBox = collider.GetComponent<HurtBox>(),
                    distanceSqr = (collider.transform.position - origin).sqrMagnitude
                });
            }
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            candidates.RemoveAll(c => !c.hurtBox || !teamMask.HasTeam(c.hurtBox.teamIndex));
            return this;
        }

        public SphereSearch OrderCandidatesByDistance()
        {
            candidates.Sort((a, b) => a.distanceSqr.CompareTo(b.distanceSqr));
            return this;
        }

        // Keeps the first hurt box of each health component (and drops colliders without one).
        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            var seen = new HashSet<HealthComponent>();
            candidates.RemoveAll(c => !c.hurtBox || !c.hurtBox.healthComponent || !seen.Add(c.hurtBox.healthComponent));
            return this;
        }

        public SphereSearch GetHurtBoxes(List<HurtBox> dest)
        {
            foreach (Candidate c in candidates) if (c.hurtBox) dest.Add(c.hurtBox);
            return this;
        }

        public HurtBox[] GetHurtBoxes()
        {
            var list = new List<HurtBox>();
            GetHurtBoxes(list);
            return list.ToArray();
        }
    }
}

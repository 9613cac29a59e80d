// Stand-in for the game's projectiles: ProjectileManager fires a prefab copy with owner, team, damage, force
// and crit; ProjectileController, ProjectileDamage and ProjectileSimple (straight flight, then destroyed)
// hold that state.
using UnityEngine;

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public GameObject target;
        public bool useSpeedOverride;
        public float speedOverride;
        public bool useFuseOverride;
        public float fuseOverride;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public DamageTypeCombo? damageTypeOverride;
    }

    public class ProjectileManager
    {
        private static ProjectileManager _instance;
        public static ProjectileManager instance => _instance ?? (_instance = new ProjectileManager());

        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner,
            float damage, float force, bool crit, DamageColorIndex damageColorIndex = DamageColorIndex.Default,
            GameObject target = null, float speedOverride = -1f, DamageTypeCombo? damageType = null)
        {
            FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = prefab,
                position = position,
                rotation = rotation,
                owner = owner,
                damage = damage,
                force = force,
                crit = crit,
                damageColorIndex = damageColorIndex,
                target = target,
                useSpeedOverride = speedOverride >= 0f,
                speedOverride = speedOverride,
                damageTypeOverride = damageType
            });
        }

        public void FireProjectile(FireProjectileInfo info)
        {
            FireProjectileInstance(info);
        }

        /// <summary>Stand-in: fires like FireProjectile and returns the spawned copy.</summary>
        public GameObject FireProjectileInstance(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return null;
            Quaternion rotation = info.rotation;
            if (rotation.x == 0f && rotation.y == 0f && rotation.z == 0f && rotation.w == 0f) rotation = Quaternion.identity;
            GameObject projectile = Object.Instantiate(info.projectilePrefab, info.position, rotation);

            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = info.owner;
                controller.procChainMask = info.procChainMask;
                controller.target = info.target;
            }
            TeamFilter teamFilter = projectile.GetComponent<TeamFilter>();
            if (teamFilter) teamFilter.teamIndex = TeamComponent.GetObjectTeam(info.owner);

            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.force = info.force;
                damage.crit = info.crit;
                damage.damageColorIndex = info.damageColorIndex;
                if (info.damageTypeOverride.HasValue) damage.damageType = info.damageTypeOverride.Value;
            }

            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            if (simple)
            {
                if (info.useSpeedOverride) simple.desiredForwardSpeed = info.speedOverride;
                if (info.useFuseOverride) simple.lifetime = info.fuseOverride;
            }

            Vector3 p = info.position;
            EngineLoop.Report("projectile", projectile.name + " fired by " + (info.owner ? info.owner.name : "nobody")
                + " at (" + p.x.ToString("F1") + ", " + p.y.ToString("F1") + ", " + p.z.ToString("F1") + "), damage "
                + info.damage.ToString("F1") + (info.crit ? " (crit)" : "") + ", team " + (teamFilter ? teamFilter.teamIndex : TeamIndex.None));
            return projectile;
        }
    }

    [RequireComponent(typeof(TeamFilter))]
    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public string startSound;
        public float procCoefficient = 1f;
        public bool cannotBeDeleted;
        public bool canImpactOnTrigger;
        public ProcChainMask procChainMask;
        public GameObject owner;
        [System.NonSerialized]
        public GameObject target;
        [System.NonSerialized]
        private TeamFilter cachedTeamFilter;

        public TeamFilter teamFilter => cachedTeamFilter ? cachedTeamFilter : (cachedTeamFilter = GetComponent<TeamFilter>());

        private void Start()
        {
            if (!string.IsNullOrEmpty(startSound)) Util.PlaySound(startSound, gameObject);
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    // Flies along its forward at desiredForwardSpeed and is destroyed when its lifetime is over.
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 10f;
        public float lifetime = 5f;
        public bool updateAfterFiring;
        [System.NonSerialized]
        private float age;

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            transform.position += transform.forward * (desiredForwardSpeed * dt);
            age += dt;
            if (age >= lifetime) Object.Destroy(gameObject);
        }
    }
}

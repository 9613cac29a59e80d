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
        public float damage;
        public float force;
        public bool crit;
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        public void FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return;
            Quaternion rotation = info.rotation;
            if (rotation.x == 0f && rotation.y == 0f && rotation.z == 0f && rotation.w == 0f) rotation = Quaternion.identity;
            GameObject projectile = Object.Instantiate(info.projectilePrefab, info.position, rotation);

            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller) controller.owner = info.owner;
            TeamFilter teamFilter = projectile.GetComponent<TeamFilter>();
            if (teamFilter) teamFilter.teamIndex = TeamComponent.GetObjectTeam(info.owner);
            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.force = info.force;
                damage.crit = info.crit;
            }

            Vector3 p = info.position;
            EngineLoop.Report("projectile", projectile.name + " fired by " + (info.owner ? info.owner.name : "nobody")
                + " at (" + p.x.ToString("F1") + ", " + p.y.ToString("F1") + ", " + p.z.ToString("F1") + "), damage "
                + info.damage.ToString("F1") + (info.crit ? " (crit)" : "") + ", team " + (teamFilter ? teamFilter.teamIndex : TeamIndex.None));
        }
    }

    [RequireComponent(typeof(TeamFilter))]
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;

        public TeamFilter teamFilter => GetComponent<TeamFilter>();
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
    }

    // Flies along its forward at desiredForwardSpeed and is destroyed when its lifetime is over.
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 10f;
        public float lifetime = 5f;
        [System.NonSerialized]
        private float age;

        /// <summary>
        /// This stub moves the transform directly each physics step, while the game's
        /// ProjectileSimple sets its Rigidbody's velocity instead.
        /// </summary>
        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            transform.position += transform.forward * (desiredForwardSpeed * dt);
            age += dt;
            if (age >= lifetime) Object.Destroy(gameObject);
        }
    }
}

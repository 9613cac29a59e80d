// Stand-in for the Risk of Ruina mod's projectiles: the four shockwave zones (small, medium, large, scepter)
// and the pillar, each a stationary projectile carrying its controller.
using System.Collections.Generic;
using RiskOfRuinaMod.Modules.Misc;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RiskOfRuinaMod.Modules
{
    public static class Projectiles
    {
        public static GameObject pillarPrefab;
        public static GameObject shockwaveSmallPrefab;
        public static GameObject shockwaveMediumPrefab;
        public static GameObject shockwaveLargePrefab;
        public static GameObject shockwaveScepterPrefab;

        internal static readonly List<GameObject> projectilePrefabs = new List<GameObject>();

        internal static void Initialize()
        {
            shockwaveSmallPrefab = CreateShockwave("ArbiterShockwaveSmall", 15f, 0.1f);
            shockwaveMediumPrefab = CreateShockwave("ArbiterShockwaveMedium", 25f, 0.15f);
            shockwaveLargePrefab = CreateShockwave("ArbiterShockwaveLarge", 40f, 0.2f);
            shockwaveScepterPrefab = CreateShockwave("ArbiterShockwaveScepter", 60f, 0.25f);
            pillarPrefab = Create("ArbiterPillar", ArbiterPillarController.Lifetime, "PillarLight", new Color(0.3f, 0.8f, 0.9f));
            pillarPrefab.AddComponent<ArbiterPillarController>();
        }

        private static GameObject CreateShockwave(string prefabName, float radius, float barrierAmount)
        {
            GameObject prefab = Create(prefabName, ArbiterShockwaveController.Lifetime, "ShockwaveRing", Asset.gold);
            ArbiterShockwaveController wave = prefab.AddComponent<ArbiterShockwaveController>();
            wave.radius = radius;
            wave.barrierAmount = barrierAmount;
            return prefab;
        }

        // A projectile that stays where it is fired (its controller removes it; the lifetime is a backstop),
        // with a particle child to show it.
        private static GameObject Create(string prefabName, float lifetime, string visualName, Color color)
        {
            GameObject prefab = Prefabs.Create(prefabName);
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<ProjectileController>();
            prefab.AddComponent<ProjectileDamage>();
            ProjectileSimple simple = prefab.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = 0f;
            simple.lifetime = lifetime + 0.5f;
            Rigidbody rigidbody = prefab.AddComponent<Rigidbody>();
            rigidbody.useGravity = false;
            rigidbody.isKinematic = true;
            projectilePrefabs.Add(prefab);

            ParticleSystem particles = Prefabs.Child(prefab.transform, visualName, Vector3.zero).AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.startColor = color;
            main.startLifetime = 1f;
            main.startSize = 1f;
            main.playOnAwake = true;
            return prefab;
        }
    }
}

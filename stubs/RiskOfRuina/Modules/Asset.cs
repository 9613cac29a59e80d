// Stand-in for the Risk of Ruina mod's assets: its asset bundle (built here: her mesh, textures and
// materials, the chains overlay, icon sprites) and its effect prefabs (arm swing, fairy delete, lock).
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RiskOfRuinaMod.Modules
{
    public static class Asset
    {
        public static AssetBundle mainAssetBundle;

        public static GameObject armSwingEffect;
        public static GameObject fairyDeleteEffect;
        public static GameObject lockEffect1s;
        public static GameObject lockEffect2s;
        public static GameObject lockEffect3s;
        public static GameObject lockEffect4s;
        public static GameObject lockEffect5s;

        internal static readonly List<GameObject> effectPrefabs = new List<GameObject>();

        internal static readonly Color gold = Color.HSVToRGB(0.12f, 0.78f, 0.82f);
        private static readonly Color chainGrey = new Color(0.6f, 0.6f, 0.65f);

        internal static void Initialize()
        {
            if (mainAssetBundle)
            {
                return;
            }
            mainAssetBundle = new AssetBundle { name = "arbiterbundle", hideFlags = HideFlags.HideAndDontSave };

            Mesh mesh = ArbiterMesh.Build(out List<Rect>[] faceRects);
            ArbiterMesh.Paint(faceRects, out Texture2D albedo, out Texture2D emission);
            Material material = new Material(Shader.Find("Hopoo Games/Deferred/Standard")) { name = "matArbiter" };
            material.SetColor("_Color", Color.white);
            material.SetTexture("_MainTex", albedo);
            material.SetTexture("_EmTex", emission);
            material.SetColor("_EmColor", gold);
            material.SetFloat("_EmPower", 1f);
            Add("meshArbiter", mesh);
            Add("texArbiter", albedo);
            Add("texArbiterEmission", emission);
            Add("matArbiter", material);

            var chainPixels = new Color[32 * 32];
            for (int i = 0; i < chainPixels.Length; i++)
            {
                // Diagonal links.
                chainPixels[i] = ((i % 32 + i / 32) / 4) % 2 == 0 ? new Color(0.75f, 0.75f, 0.8f, 1f) : new Color(0f, 0f, 0f, 0f);
            }
            Material chains = new Material(Shader.Find("Hopoo Games/Deferred/Standard")) { name = "matChains" };
            chains.SetTexture("_MainTex", ArbiterMesh.NewTexture("texChains", chainPixels));
            Add("matChains", chains);

            AddIcon("texArbiterIcon", new Color(0.2f, 0.2f, 0.22f));
            AddIcon("texArbiterSkinIcon", new Color(0.2f, 0.2f, 0.22f));
            AddIcon("texArbiterPassiveIcon", new Color(0.95f, 0.8f, 0.3f));
            AddIcon("texArbiterPrimaryIcon", new Color(0.9f, 0.75f, 0.25f));
            AddIcon("texArbiterSecondaryIcon", new Color(0.6f, 0.6f, 0.65f));
            AddIcon("texArbiterUtilityIcon", new Color(0.85f, 0.65f, 0.2f));
            AddIcon("texArbiterUtilityTwoIcon", new Color(0.95f, 0.55f, 0.15f));
            AddIcon("texArbiterSpecialIcon", new Color(0.7f, 0.5f, 0.1f));
            AddIcon("texArbiterSpecialScepterIcon", new Color(0.9f, 0.35f, 0.1f));
            AddIcon("texEnduringBuff", new Color(1f, 0.85f, 0.35f));
            AddIcon("texLockBuff", new Color(0.75f, 0.75f, 0.8f));
            AddIcon("texFairyBuff", new Color(1f, 0.9f, 0.5f));
            AddIcon("texFeebleBuff", new Color(0.5f, 0.4f, 0.6f));
            AddIcon("texPillarBuff", new Color(0.3f, 0.8f, 0.9f));

            armSwingEffect = CreateEffect("ArbiterSwingEffect", 0.5f, false, gold);
            fairyDeleteEffect = CreateEffect("FairyDeleteEffect", 1f, true, new Color(1f, 0.9f, 0.5f));
            lockEffect1s = CreateEffect("LockEffect1s", 1f, false, chainGrey);
            lockEffect2s = CreateEffect("LockEffect2s", 2f, false, chainGrey);
            lockEffect3s = CreateEffect("LockEffect3s", 3f, false, chainGrey);
            lockEffect4s = CreateEffect("LockEffect4s", 4f, false, chainGrey);
            lockEffect5s = CreateEffect("LockEffect5s", 5f, false, chainGrey);
        }

        /// <summary>A new copy of a bundle material that keeps its textures, with the given emission.</summary>
        public static Material CreateMaterial(string materialName, float emission, Color emissionColor)
        {
            Material source = mainAssetBundle ? mainAssetBundle.LoadAsset<Material>(materialName) : null;
            if (!source)
            {
                return null;
            }
            Material material = new Material(source) { name = materialName };
            material.SetFloat("_EmPower", emission);
            material.SetColor("_EmColor", emissionColor);
            return material;
        }

        /// <summary>The lock effect that lasts as long as a lock given with that many resist stacks (5 s down to 1 s).</summary>
        internal static GameObject LockEffect(int resistStacks)
        {
            switch (resistStacks)
            {
                case 0: return lockEffect5s;
                case 1: return lockEffect4s;
                case 2: return lockEffect3s;
                case 3: return lockEffect2s;
                default: return lockEffect1s;
            }
        }

        private static void Add(string assetName, Object asset)
        {
            asset.hideFlags = HideFlags.HideAndDontSave;
            mainAssetBundle.AddAsset(assetName, asset);
        }

        // A 64 x 64 icon: a coloured disc with a gold rim on black.
        private static void AddIcon(string iconName, Color color)
        {
            var pixels = new Color[64 * 64];
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    float d = Mathf.Sqrt((x - 31.5f) * (x - 31.5f) + (y - 31.5f) * (y - 31.5f));
                    pixels[y * 64 + x] = d < 24f ? color : d < 28f ? gold : Color.black;
                }
            }
            Texture2D texture = ArbiterMesh.NewTexture(iconName, pixels);
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
            sprite.name = iconName;
            Add(iconName, sprite);
        }

        // An effect prefab: EffectComponent on the root, a particle burst child.
        private static GameObject CreateEffect(string effectName, float lifetime, bool applyScale, Color color)
        {
            GameObject effect = Prefabs.Create(effectName);
            EffectComponent component = effect.AddComponent<EffectComponent>();
            component.lifetime = lifetime;
            component.applyScale = applyScale;
            component.parentToReferencedTransform = true;
            effect.AddComponent<NetworkIdentity>();

            GameObject burst = Prefabs.Child(effect.transform, "Particles", Vector3.zero);
            ParticleSystem particles = burst.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.startColor = color;
            main.startLifetime = Mathf.Min(lifetime, 1f);
            main.startSize = 0.5f;
            main.playOnAwake = true;
            ParticleSystem.EmissionModule emission = particles.emission;
            emission.enabled = true;
            emission.rateOverTime = 20f;
            effectPrefabs.Add(effect);
            return effect;
        }
    }
}

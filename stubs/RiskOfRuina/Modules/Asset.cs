// Stand-in for the Risk of Ruina mod's assets: its asset bundle (built here: her mesh and material, the chains
// overlay, icon sprites) and its effect prefabs (arm swing, fairy delete, lock).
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

        internal static void Initialize()
        {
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

            AddIcon("texArbiterSkinIcon", new Color(0.2f, 0.2f, 0.22f));
            AddIcon("texArbiterPrimaryIcon", new Color(0.9f, 0.75f, 0.25f));
            AddIcon("texArbiterSecondaryIcon", new Color(0.6f, 0.6f, 0.65f));
            AddIcon("texArbiterUtilityIcon", new Color(0.85f, 0.65f, 0.2f));
            AddIcon("texArbiterUtilityTwoIcon", new Color(0.95f, 0.55f, 0.15f));
            AddIcon("texArbiterSpecialIcon", new Color(0.7f, 0.5f, 0.1f));
            AddIcon("texArbiterSpecialScepterIcon", new Color(0.9f, 0.35f, 0.1f));
            AddIcon("texEnduringBuff", new Color(1f, 0.85f, 0.35f));

            armSwingEffect = CreateEffect("ArbiterSwingEffect", 0.5f, gold);
            fairyDeleteEffect = CreateEffect("FairyDeleteEffect", 1f, new Color(1f, 0.9f, 0.5f));
            fairyDeleteEffect.GetComponent<EffectComponent>().applyScale = true;
            GameObject LockEffect(int seconds) => CreateEffect("LockEffect" + seconds + "s", seconds, new Color(0.6f, 0.6f, 0.65f));
            lockEffect1s = LockEffect(1);
            lockEffect2s = LockEffect(2);
            lockEffect3s = LockEffect(3);
            lockEffect4s = LockEffect(4);
            lockEffect5s = LockEffect(5);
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

        private static void Add(string assetName, Object asset)
        {
            asset.hideFlags = HideFlags.HideAndDontSave;
            mainAssetBundle.AddAsset(assetName, asset);
        }

        // A 64 x 64 icon: a coloured disc with a gold rim on black.
        private static void AddIcon(string iconName, Color color)
        {
            var pixels = new Color[64 * 64];
            for (int i = 0; i < pixels.Length; i++)
            {
                float d = new Vector2(i % 64 - 31.5f, i / 64 - 31.5f).magnitude;
                pixels[i] = d < 24f ? color : d < 28f ? gold : Color.black;
            }
            Sprite sprite = Sprite.Create(ArbiterMesh.NewTexture(iconName, pixels), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
            sprite.name = iconName;
            Add(iconName, sprite);
        }

        // An effect prefab: EffectComponent on the root, a particle burst child.
        private static GameObject CreateEffect(string effectName, float lifetime, Color color)
        {
            GameObject effect = Prefabs.Create(effectName);
            effect.AddComponent<EffectComponent>().lifetime = lifetime;
            effect.AddComponent<NetworkIdentity>();

            ParticleSystem particles = Prefabs.Child(effect.transform, "Particles", Vector3.zero).AddComponent<ParticleSystem>();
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

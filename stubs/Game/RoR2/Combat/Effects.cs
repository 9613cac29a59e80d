// Stand-in for the game's effect system: EffectManager spawns an effect prefab copy at a position or at a
// named child of a body's model, EffectComponent and DestroyOnTimer remove it, and ShakeEmitter reports a
// camera shake.
using System;
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public Color32 color = new Color32(255, 255, 255, 255);
        public Vector3 start;
        public float genericFloat;
        public uint genericUInt;
        public bool genericBool;
        public GameObject rootObject;
        public short modelChildIndex = -1;

        public EffectData()
        {
        }

        public EffectData(Vector3 origin)
        {
            this.origin = origin;
        }

        public EffectData Clone() => (EffectData)MemberwiseClone();
    }

    public static class EffectManager
    {
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            if (effectData == null) effectData = new EffectData();
            GameObject effect = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = effectData.Clone();
                if (component.applyScale) effect.transform.localScale = Vector3.one * effectData.scale;
                if (component.parentToReferencedTransform && effectData.rootObject)
                    effect.transform.SetParent(effectData.rootObject.transform, true);
            }
            Vector3 p = effectData.origin;
            EngineLoop.Report("effect", effect.name + " at (" + p.x.ToString("F1") + ", " + p.y.ToString("F1") + ", "
                + p.z.ToString("F1") + ")" + (Math.Abs(effectData.scale - 1f) > 0.001f ? ", scale " + effectData.scale.ToString("F1") : ""));
        }

        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit)
        {
            SpawnEffect(effectPrefab, new EffectData { origin = position, rotation = rotation }, transmit);
        }

        /// <summary>Spawns at the named child of the object's model ChildLocator (else at the object) and follows it.</summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!effectPrefab || !obj) return;
            Transform muzzle = FindMuzzle(obj, muzzleName);
            Transform at = muzzle ? muzzle : obj.transform;
            GameObject effect = UnityEngine.Object.Instantiate(effectPrefab, at.position, at.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = new EffectData { origin = at.position, rotation = at.rotation, rootObject = obj };
                if (component.parentToReferencedTransform) effect.transform.SetParent(at, true);
            }
            EngineLoop.Report("effect", effect.name + " at " + (muzzle ? muzzleName : "origin") + " of " + obj.name);
        }

        private static Transform FindMuzzle(GameObject obj, string muzzleName)
        {
            if (string.IsNullOrEmpty(muzzleName)) return null;
            ModelLocator locator = obj.GetComponent<ModelLocator>();
            Transform model = locator ? locator.modelTransform : null;
            ChildLocator children = model ? model.GetComponent<ChildLocator>() : null;
            return children ? children.FindChild(muzzleName) : null;
        }
    }

    // Carries the effect's data; an effect without a DestroyOnTimer removes itself after lifetime seconds.
    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale;
        public bool parentToReferencedTransform = true;
        public bool positionAtReferencedTransform;
        public string soundName;
        public float lifetime = 2f;
        [NonSerialized]
        public EffectData effectData;

        private void Start()
        {
            if (!string.IsNullOrEmpty(soundName)) Util.PlaySound(soundName, gameObject);
            if (!GetComponent<DestroyOnTimer>()) Destroy(gameObject, lifetime);
        }
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration = 1f;
        public bool resetAgeOnDisable;
        [NonSerialized]
        public float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }

        private void OnDisable()
        {
            if (resetAgeOnDisable) age = 0f;
        }
    }

    [Serializable]
    public struct Wave
    {
        public float amplitude;
        public float frequency;
        public float cycleOffset;

        public float Evaluate(float t) => amplitude * Mathf.Sin(2f * Mathf.PI * (frequency * t + cycleOffset));
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public bool shakeOnStart = true;
        public bool shakeOnEnable;
        public Wave wave;
        public float duration = 1f;
        public float radius = 10f;
        public bool scaleShakeRadiusWithLocalScale;
        public bool amplitudeTimeDecay = true;
        [NonSerialized]
        public float age;

        /// <summary>The shake's amplitude now (decaying linearly when amplitudeTimeDecay), 0 when over.</summary>
        public float CurrentAmplitude =>
            age >= duration ? 0f : wave.amplitude * (amplitudeTimeDecay ? 1f - age / duration : 1f);

        private void Start()
        {
            if (shakeOnStart) StartShake();
        }

        private void OnEnable()
        {
            if (shakeOnEnable) StartShake();
        }

        public void StartShake()
        {
            age = 0f;
            EngineLoop.Report("effect", "camera shake from " + name + ": " + duration.ToString("F1") + " s, amplitude "
                + wave.amplitude.ToString("F2") + ", radius " + radius.ToString("F1"));
        }

        private void Update()
        {
            age += Time.deltaTime;
        }
    }
}

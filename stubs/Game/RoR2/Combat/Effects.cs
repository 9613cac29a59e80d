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
        public float genericFloat;
    }

    public static class EffectManager
    {
        /// <summary>
        /// transmit is ignored: this stub only spawns and reports the copy locally, while the
        /// game's EffectManager also sends the effect to clients when transmit is true.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            GameObject effect = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component && component.applyScale) effect.transform.localScale = Vector3.one * effectData.scale;
            Vector3 p = effectData.origin;
            EngineLoop.Report("effect", effect.name + " at (" + p.x.ToString("F1") + ", " + p.y.ToString("F1") + ", "
                + p.z.ToString("F1") + ")" + (Math.Abs(effectData.scale - 1f) > 0.001f ? ", scale " + effectData.scale.ToString("F1") : ""));
        }

        // Spawns at the named child of the object's model ChildLocator (else at the object) and follows it.
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            // transmit is ignored here as well, so the flash exists only on this side.
            if (!effectPrefab || !obj) return;
            ModelLocator locator = obj.GetComponent<ModelLocator>();
            ChildLocator children = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ChildLocator>() : null;
            Transform muzzle = children && !string.IsNullOrEmpty(muzzleName) ? children.FindChild(muzzleName) : null;
            Transform at = muzzle ? muzzle : obj.transform;
            GameObject effect = UnityEngine.Object.Instantiate(effectPrefab, at.position, at.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component && component.parentToReferencedTransform) effect.transform.SetParent(at, true);
            EngineLoop.Report("effect", effect.name + " at " + (muzzle ? muzzleName : "origin") + " of " + obj.name);
        }
    }

    // An effect without a DestroyOnTimer removes itself after lifetime seconds.
    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale;
        public bool parentToReferencedTransform = true;
        public float lifetime = 2f;

        private void Start()
        {
            if (!GetComponent<DestroyOnTimer>()) Destroy(gameObject, lifetime);
        }
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration = 1f;
        [NonSerialized]
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    [Serializable]
    public struct Wave
    {
        public float amplitude;
        public float frequency;
        public float cycleOffset;
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public Wave wave;
        public float duration = 1f;
        public float radius = 10f;
        public bool scaleShakeRadiusWithLocalScale;
        public bool amplitudeTimeDecay = true;

        /// <summary>
        /// No camera moves in this stub: Start only reports the settings, while the game's
        /// ShakeEmitter shakes nearby cameras over its duration.
        /// </summary>
        private void Start()
        {
            EngineLoop.Report("effect", "camera shake from " + name + ": " + duration.ToString("F1") + " s, amplitude "
                + wave.amplitude.ToString("F2") + ", radius " + radius.ToString("F1"));
        }
    }
}

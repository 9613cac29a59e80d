// Stand-in for Unity's Gradient and AnimationCurve: keyed colour/alpha gradients with linear blending and
// Hermite-interpolated keyframe curves, clamped outside their keys.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's Gradient and AnimationCurve. Gradients blend colour and alpha keys
    /// separately by their sorted times. Curves use cubic Hermite interpolation between sorted
    /// keys, hold the end values outside them and step where a tangent is infinite.
    /// </summary>
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys => (GradientColorKey[])colors.Clone();

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            colors = (GradientColorKey[])(colorKeys ?? new GradientColorKey[0]).Clone();
            alphas = (GradientAlphaKey[])(alphaKeys ?? new GradientAlphaKey[0]).Clone();
            Array.Sort(colors, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(alphas, (a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>
        /// Always blends linearly; Unity's Gradient also has a mode that holds each key's colour
        /// fixed, which this stub lacks.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = colors.Length == 0 ? Color.white : colors[colors.Length - 1].color;
            for (int i = 0; i + 1 < colors.Length; i++)
                if (time <= colors[i + 1].time)
                {
                    c = Color.Lerp(colors[i].color, colors[i + 1].color, Frac(time, colors[i].time, colors[i + 1].time));
                    break;
                }
            c.a = alphas.Length == 0 ? 1f : alphas[alphas.Length - 1].alpha;
            for (int i = 0; i + 1 < alphas.Length; i++)
                if (time <= alphas[i + 1].time)
                {
                    c.a = Mathf.Lerp(alphas[i].alpha, alphas[i + 1].alpha, Frac(time, alphas[i].time, alphas[i + 1].time));
                    break;
                }
            return c;
        }

        private static float Frac(float t, float t0, float t1) => t1 > t0 ? (t - t0) / (t1 - t0) : t > t0 ? 1f : 0f;

        internal Gradient Copy()
        {
            var g = new Gradient();
            g.SetKeys(colors, alphas);
            return g;
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent = 0f, float outTangent = 0f)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] keyArray;

        public AnimationCurve(params Keyframe[] keys)
        {
            keyArray = (Keyframe[])(keys ?? new Keyframe[0]).Clone();
            Array.Sort(keyArray, (a, b) => a.time.CompareTo(b.time));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public float Evaluate(float time)
        {
            if (keyArray.Length == 0) return 0f;
            if (time <= keyArray[0].time) return keyArray[0].value;
            Keyframe last = keyArray[keyArray.Length - 1];
            if (time >= last.time) return last.value;
            int i = 0;
            while (time > keyArray[i + 1].time) i++;
            Keyframe k0 = keyArray[i], k1 = keyArray[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
                   + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
        }
    }
}

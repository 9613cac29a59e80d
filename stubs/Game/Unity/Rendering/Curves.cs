// Stand-in for Unity's Gradient and AnimationCurve: keyed colour/alpha gradients with linear blending and
// Hermite-interpolated keyframe curves, clamped outside their keys.
using System;

namespace UnityEngine
{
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

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])colors.Clone();
            set => SetKeys(value, alphas);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])alphas.Clone();
            set => SetKeys(colors, value);
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            colors = (GradientColorKey[])(colorKeys ?? new GradientColorKey[0]).Clone();
            alphas = (GradientAlphaKey[])(alphaKeys ?? new GradientAlphaKey[0]).Clone();
            Array.Sort(colors, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(alphas, (a, b) => a.time.CompareTo(b.time));
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            for (int i = 0; i < colors.Length; i++)
            {
                if (i == 0 && time <= colors[0].time) { c = colors[0].color; break; }
                if (i == colors.Length - 1) { c = colors[i].color; break; }
                if (time <= colors[i + 1].time)
                {
                    float span = colors[i + 1].time - colors[i].time;
                    c = Color.Lerp(colors[i].color, colors[i + 1].color, span > 0f ? (time - colors[i].time) / span : 1f);
                    break;
                }
            }
            float a = 1f;
            for (int i = 0; i < alphas.Length; i++)
            {
                if (i == 0 && time <= alphas[0].time) { a = alphas[0].alpha; break; }
                if (i == alphas.Length - 1) { a = alphas[i].alpha; break; }
                if (time <= alphas[i + 1].time)
                {
                    float span = alphas[i + 1].time - alphas[i].time;
                    a = Mathf.Lerp(alphas[i].alpha, alphas[i + 1].alpha, span > 0f ? (time - alphas[i].time) / span : 1f);
                    break;
                }
            }
            c.a = a;
            return c;
        }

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

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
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
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get => (Keyframe[])keyArray.Clone();
            set
            {
                keyArray = (Keyframe[])(value ?? new Keyframe[0]).Clone();
                Array.Sort(keyArray, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => keyArray.Length;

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

// Stand-in for Unity's LineRenderer and TrailRenderer: a line keeps its points, width and colours; a trail
// records its transform's positions while emitting (in LateUpdate) and drops those older than its time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LineTextureMode { Stretch, Tile }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[2] { Vector3.zero, new Vector3(0f, 0f, 1f) };
        private Gradient gradient = new Gradient();

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0f, 1f));
        public int numCapVertices { get; set; }

        public int positionCount
        {
            get => points.Length;
            set => Array.Resize(ref points, Math.Max(0, value));
        }

        /// <summary>
        /// This stub has no GetPosition or GetPositions, unlike Unity's LineRenderer, so points can
        /// be set here but not read back.
        /// </summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < points.Length) points[index] = position;
        }

        /// <summary>Sets up to positionCount points; positionCount itself is not changed.</summary>
        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < points.Length; i++) points[i] = positions[i];
        }

        public Gradient colorGradient
        {
            get => gradient.Copy();
            set => gradient = value != null ? value.Copy() : new Gradient();
        }

        public Color startColor
        {
            get => gradient.Evaluate(0f);
            set => gradient = Ends(value, endColor);
        }

        public Color endColor
        {
            get => gradient.Evaluate(1f);
            set => gradient = Ends(startColor, value);
        }

        private static Gradient Ends(Color start, Color end)
        {
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(start, 0f), new GradientColorKey(end, 1f) },
                new[] { new GradientAlphaKey(start.a, 0f), new GradientAlphaKey(end.a, 1f) });
            return g;
        }
    }

    public class TrailRenderer : Renderer
    {
        private Gradient gradient = new Gradient();
        /// <summary>
        /// The recorded trail points stay private in this stub; Unity's TrailRenderer exposes them
        /// through positionCount, GetPosition and GetPositions.
        /// </summary>
        [NonSerialized] private List<Vector3> points = new List<Vector3>();
        [NonSerialized] private List<float> times = new List<float>();

        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0f, 1f));
        public bool emitting { get; set; } = true;
        public int numCapVertices { get; set; }
        public LineTextureMode textureMode { get; set; }

        public Gradient colorGradient
        {
            get => gradient.Copy();
            set => gradient = value != null ? value.Copy() : new Gradient();
        }

        public void Clear()
        {
            points.Clear();
            times.Clear();
        }

        private void LateUpdate()
        {
            float now = Time.time;
            while (times.Count > 0 && now - times[0] > time)
            {
                points.RemoveAt(0);
                times.RemoveAt(0);
            }
            if (!enabled || !emitting) return;
            Vector3 here = transform.position;
            if (points.Count == 0 || (here - points[points.Count - 1]).magnitude >= minVertexDistance)
            {
                points.Add(here);
                times.Add(now);
            }
        }
    }
}

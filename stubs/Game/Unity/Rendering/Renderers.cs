// Stand-in for Unity's Renderer, MeshRenderer, MeshFilter and SkinnedMeshRenderer: materials, shadow
// settings, property-block overrides and approximate world bounds; nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] materialSlots = new Material[0];
        [NonSerialized] private MaterialPropertyBlock overrides;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => materialSlots.Length > 0 ? materialSlots[0] : null;
            set
            {
                if (materialSlots.Length == 0) materialSlots = new Material[1];
                materialSlots[0] = value;
            }
        }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public void GetPropertyBlock(MaterialPropertyBlock properties) => MaterialPropertyBlock.Copy(overrides, properties);

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) overrides = null;
            else MaterialPropertyBlock.Copy(properties, overrides ?? (overrides = new MaterialPropertyBlock()));
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }

        /// <summary>World axis-aligned box around the mesh's bounds under the root bone.</summary>
        public override Bounds bounds
        {
            get
            {
                if (!sharedMesh) return base.bounds;
                Transform t = rootBone ? rootBone : transform;
                Bounds local = sharedMesh.bounds;
                var world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(t.TransformPoint(local.center + Vector3.Scale(local.extents,
                        new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f))));
                return world;
            }
        }
    }
}

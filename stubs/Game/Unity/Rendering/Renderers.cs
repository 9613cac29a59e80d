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
        [NonSerialized] private Material instanced;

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

        public Material[] sharedMaterials
        {
            get => (Material[])materialSlots.Clone();
            set => materialSlots = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// <summary>The renderer's own copy of its first material, made on first use as Unity does.</summary>
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (!shared || shared == instanced) return shared;
                instanced = new Material(shared) { name = shared.name + " (Instance)" };
                sharedMaterial = instanced;
                return instanced;
            }
            set => sharedMaterial = value;
        }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (overrides != null) overrides.CopyTo(properties);
            else properties.Clear();
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                overrides = null;
                return;
            }
            if (overrides == null) overrides = new MaterialPropertyBlock();
            properties.CopyTo(overrides);
        }

        /// <summary>World axis-aligned box around a local box under a transform.</summary>
        internal static Bounds ToWorld(Bounds local, Transform t)
        {
            var world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = local.center + Vector3.Scale(local.extents,
                    new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                world.Encapsulate(t.TransformPoint(corner));
            }
            return world;
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter && filter.sharedMesh ? ToWorld(filter.sharedMesh.bounds, transform) : base.bounds;
            }
        }
    }

    public class MeshFilter : Component
    {
        private Mesh meshValue;
        [NonSerialized] private bool ownsMesh;

        public Mesh sharedMesh
        {
            get => meshValue;
            set
            {
                meshValue = value;
                ownsMesh = false;
            }
        }

        /// <summary>The filter's own copy of its mesh, made on first use as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh && !ownsMesh)
                {
                    Mesh copy = Object.Instantiate(sharedMesh);
                    copy.name = sharedMesh.name + " Instance";
                    meshValue = copy;
                    ownsMesh = true;
                }
                return sharedMesh;
            }
            set => sharedMesh = value;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }

        public override Bounds bounds =>
            sharedMesh ? ToWorld(sharedMesh.bounds, rootBone ? rootBone : transform) : base.bounds;
    }
}

// Stand-in for Unity's Renderer family and MeshFilter (UnityEngine): material slots (per-renderer instances on first
// `material` access, as in Unity), flags, and world bounds from the mesh.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private Material[] _sharedMaterials = new Material[0];
        [SerializeField] private ShadowCastingMode _shadowCastingMode = ShadowCastingMode.On;
        private MaterialPropertyBlock _propertyBlock;

        public bool enabled { get => _enabled; set => _enabled = value; }
        public ShadowCastingMode shadowCastingMode { get => _shadowCastingMode; set => _shadowCastingMode = value; }

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set
            {
                // A fresh array, so a copied renderer sharing the old array is not changed.
                Material[] slots = _sharedMaterials.Length == 0 ? new Material[1] : (Material[])_sharedMaterials.Clone();
                slots[0] = value;
                _sharedMaterials = slots;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_sharedMaterials.Clone();
            set => _sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
        }

        /// <summary>This renderer's own copy of the first material (made on first access).</summary>
        public Material material
        {
            get => _sharedMaterials.Length > 0 ? Instance(0) : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _sharedMaterials.Length; i++)
                    Instance(i);
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }

        private Material Instance(int slot)
        {
            Material m = _sharedMaterials[slot];
            if (m != null && m.InstanceOwner != this)
            {
                m = new Material(m) { name = m.name + " (Instance)", InstanceOwner = this };
                _sharedMaterials = (Material[])_sharedMaterials.Clone();
                _sharedMaterials[slot] = m;
            }
            return m;
        }

        public void GetSharedMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(_sharedMaterials);
        }

        /// <summary>
        /// This stub keeps the block object itself, so later changes to it show up in
        /// GetPropertyBlock; Unity copies the values in when SetPropertyBlock is called.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) => _propertyBlock = properties;

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (_propertyBlock != null)
                dest.CopyFrom(_propertyBlock);
        }

        /// <summary>World axis-aligned bounds of the mesh (a point at the position when there is none).</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                return mesh != null ? Bounds.Transform(transform.localToWorldMatrix, mesh.bounds) : new Bounds(transform.position, Vector3.zero);
            }
        }

        protected virtual Mesh BoundsMesh
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh _sharedMesh;

        public Mesh sharedMesh { get => _sharedMesh; set => _sharedMesh = value; }
        protected override Mesh BoundsMesh => _sharedMesh;
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh _sharedMesh;

        public Mesh sharedMesh { get => _sharedMesh; set => _sharedMesh = value; }
        /// <summary>Same mesh as sharedMesh (no per-filter copy is made).</summary>
        public Mesh mesh { get => _sharedMesh; set => _sharedMesh = value; }
    }
}

// Stand-in for Unity's Mesh and CombineInstance (UnityEngine): vertex/index data with submeshes, bounds, normals and
// a real CombineMeshes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        [SerializeField] private Vector3[] _vertices = new Vector3[0];
        [SerializeField] private Vector3[] _normals = new Vector3[0];
        [SerializeField] private Vector2[] _uv = new Vector2[0];
        [SerializeField] private Color[] _colors = new Color[0];
        [SerializeField] private List<int[]> _subMeshes = new List<int[]> { new int[0] };
        [SerializeField] private Bounds _bounds;

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get => _bounds; set => _bounds = value; }
        public int vertexCount => _vertices.Length;

        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])_colors.Clone(); set => _colors = (Color[])value.Clone(); }

        /// <summary>All submeshes' indices in order; setting makes one submesh and recalculates the bounds.</summary>
        public int[] triangles
        {
            get => _subMeshes.SelectMany(t => t).ToArray();
            set
            {
                // The indices are not checked against the vertex count, nor is the length checked
                // to be a multiple of three. Unity rejects such input; this stub stores it as
                // given.
                _subMeshes = new List<int[]> { (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set
            {
                while (_subMeshes.Count > value)
                    _subMeshes.RemoveAt(_subMeshes.Count - 1);
                while (_subMeshes.Count < value)
                    _subMeshes.Add(new int[0]);
            }
        }

        public int[] GetTriangles(int submesh) => (int[])_subMeshes[submesh].Clone();

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            if (submesh >= _subMeshes.Count)
                subMeshCount = submesh + 1;
            _subMeshes[submesh] = (int[])triangles.Clone();
            if (calculateBounds)
                RecalculateBounds();
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) =>
            SetTriangles(triangles.ToArray(), submesh, calculateBounds);

        /// <summary>
        /// No vertex limit is enforced. Unity rejects more than 65535 vertices while indexFormat is
        /// UInt16.
        /// </summary>
        public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();
        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(_vertices); }
        public void SetNormals(List<Vector3> inNormals) => _normals = inNormals.ToArray();
        /// <summary>
        /// UVs for any channel other than 0 are dropped without notice. Unity stores further UV
        /// channels as well.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) _uv = uvs.ToArray(); }
        public void SetColors(List<Color> inColors) => _colors = inColors.ToArray();

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _colors = new Color[0];
            _subMeshes = new List<int[]> { new int[0] };
            _bounds = default;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = default;
                return;
            }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices)
                b.Encapsulate(v);
            _bounds = b;
        }

        /// <summary>Vertex normals from the area-weighted normals of the faces around each vertex.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[_vertices.Length];
            foreach (int[] tris in _subMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 n = Vector3.Cross(_vertices[tris[i + 1]] - _vertices[tris[i]], _vertices[tris[i + 2]] - _vertices[tris[i]]);
                    sums[tris[i]] += n;
                    sums[tris[i + 1]] += n;
                    sums[tris[i + 2]] += n;
                }
            }
            _normals = sums.Select(n => n.normalized).ToArray();
        }

        /// <summary>
        /// Appends every instance's whole vertex buffer (through its matrix) and the indices of its submesh;
        /// one submesh in all when merging, else one per instance.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var cols = new List<Color>();
            var subs = new List<int[]>();
            bool allNormals = true, allUv = true, allColors = true;
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null)
                    continue;
                int offset = verts.Count;
                Matrix4x4 matrix = useMatrices ? ci.transform : Matrix4x4.identity;
                verts.AddRange(m._vertices.Select(v => matrix.MultiplyPoint3x4(v)));
                allNormals &= m._normals.Length == m._vertices.Length;
                allUv &= m._uv.Length == m._vertices.Length;
                allColors &= m._colors.Length == m._vertices.Length;
                norms.AddRange(m._normals.Select(n => matrix.MultiplyVector(n).normalized));
                uvs.AddRange(m._uv);
                cols.AddRange(m._colors);
                int sub = Math.Min(Math.Max(ci.subMeshIndex, 0), m._subMeshes.Count - 1);
                subs.Add(m._subMeshes[sub].Select(i => i + offset).ToArray());
            }
            Clear();
            _vertices = verts.ToArray();
            _normals = allNormals ? norms.ToArray() : new Vector3[0];
            _uv = allUv ? uvs.ToArray() : new Vector2[0];
            _colors = allColors ? cols.ToArray() : new Color[0];
            _subMeshes = mergeSubMeshes || subs.Count == 0 ? new List<int[]> { subs.SelectMany(t => t).ToArray() } : subs;
            RecalculateBounds();
        }
    }
}

/*
 * Builds a cloud mesh from a square heightmap. Generate sizes a grid around all CloudPins and
 * relaxes the heights toward smooth values with the border held at zero, pulling cells near each
 * pin toward that pin's height. It then records the height range and hands the heightmap to
 * HeightmapToMesh. Get, Set and CoordOf share the row-major layout and the grid origin stored in
 * transform.position, and the heightmap and its dimensions are serialized.
 */
using System.Collections.Generic;
using Ixbelor;
using Ixbelor.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame
{
    public class CloudSurface : MonoBehaviour
    {
        public MeshFilter CloudSurfacePrefab;
        /// <summary>
        /// World-space margin added on every side around the pins before the grid is sized.
        /// </summary>
        [FormerlySerializedAs("Margin")] public float Padding = 200.0f;

        /// <summary>
        /// World size of one heightmap cell; positions are divided by it to get cell coordinates.
        /// </summary>
        public float GridSize = 5;
        
        public float VertexErrorThreshold = 0.1f;

        [Range(1, 100)]
        public int SmoothSteps = 10;
        
        public AnimationCurve FixedPointFalloff = AnimationCurve.Linear(0, 1, 1, 0);
        public float FixedPointFalloffRange = 3;

        public float MinHeight;
        public float MaxHeight;

        [SerializeField, HideInInspector]
        int _xDim;

        [SerializeField, HideInInspector]
        int _zDim;

        [SerializeField, HideInInspector]
        float[] _heightmap;
        
        public void Generate()
        {
            Debug.Log("Generating Cloud Surface Mesh");
            
            var pins = FindObjectsOfType<CloudPin>();
            // The bounds start at the origin rather than at the first pin, so the covered area
            // always includes world x = 0, z = 0.
            var min = Vector3.zero;
            var max = Vector3.zero;

            foreach (var pin in pins)
            {
                var position = pin.transform.position;
                min.x = Mathf.Min(min.x, position.x);
                min.z = Mathf.Min(min.z, position.z);
                
                max.x = Mathf.Max(max.x, position.x);
                max.z = Mathf.Max(max.z, position.z);
            }

            min.x -= Padding;
            min.z -= Padding;

            // max becomes the extent from the padded minimum, then gains the far-side padding and
            // is converted to cells. For pins spanning x from -10 to 50 and z from 0 to 30, with
            // padding 200 and grid size 5, min is (-210, -200) and max is 460 by 430 units, which
            // is 92 by 86 cells.
            max -= min;
            min.Snap(GridSize);

            // The snapped minimum becomes the grid origin. CoordOf measures from
            // transform.position, so pins are mapped only after this line.
            transform.position = min;

            max.x += Padding;
            max.z += Padding;
            max /= GridSize;
            
            // Each side is rounded up to a power of two plus one vertex, and the larger side wins
            // so the grid is square. 92 and 86 cells both become 129, giving a 129 by 129
            // heightmap.
            _xDim = Mathf.NextPowerOfTwo(Mathf.RoundToInt(max.x)) + 1;
            _zDim = Mathf.NextPowerOfTwo(Mathf.RoundToInt(max.z)) + 1;
            _zDim = _xDim = Mathf.Max(_xDim, _zDim);

            var pinsPositionsOnHeightMap = new List<(int, int , float)>();
            foreach (var pin in pins)
            {
                var position = pin.transform.position;
                var (x, z) = CoordOf(position);
                // Pin height is stored relative to the origin's y.
                pinsPositionsOnHeightMap.Add((x, z, position.y - min.y));
            }
            
            // A new array is all zero, so smoothing starts from a flat surface at the origin
            // height.
            _heightmap = new float[_xDim * _zDim];

            // Each pass sweeps in place, so a cell already updated in this pass feeds the
            // neighbours after it. More SmoothSteps spread pin heights further across the grid.
            for (int step = 0; step < SmoothSteps; step++)
            {
                for (int z = 0; z < _zDim; z++)
                {
                    for (int x = 0; x < _xDim; x++)
                    {
                        // Border cells are reset to zero on every pass, which keeps the surface
                        // edge at the origin height.
                        if (x == 0 || x == _xDim - 1 || z == 0 || z == _zDim - 1)
                        {
                            Set(x, z, 0);
                            continue;
                        }
                        
                        // Interior cells take the mean of their four neighbours. These bounds
                        // checks never fire, because border cells were skipped above.
                        var heightMinusX = x > 0 ? Get(x - 1, z) : 0;
                        var heightPlusX = x < _xDim - 1 ? Get(x + 1, z) : 0;
                        var heightMinusZ = z > 0 ? Get(x, z - 1) : 0;
                        var heightPlusZ = z < _zDim - 1 ? Get(x, z + 1) : 0;
                        var average = (heightMinusX + heightPlusX + heightPlusZ + heightMinusZ) * 0.25f;
                        
                        Set(x, z, average);
                        
                        // Each pin within FixedPointFalloffRange cells pulls the cell toward its
                        // height by the falloff curve. With the default linear curve and a range
                        // of 3, a cell 1.5 cells away gets weight 0.5 and moves halfway to the pin
                        // height, and the pin's own cell takes that height exactly. Several nearby
                        // pins are applied one after another.
                        foreach (var (pinPositionX, pinPositionZ, pinHeight) in pinsPositionsOnHeightMap)
                        {
                            var distX = pinPositionX - x;
                            var distZ = pinPositionZ - z;
                            var length = Mathf.Sqrt(distX * distX + distZ * distZ);
                            
                            if (length <= FixedPointFalloffRange)
                            {
                                var current = Get(x, z);
                                var normalizedDistance = length / FixedPointFalloffRange;
                                var pulledHeight = Mathf.Lerp(current, pinHeight, FixedPointFalloff.Evaluate(normalizedDistance));
                                Set(x, z, pulledHeight);
                            }
                        }
                    }
                }
            }

            // Records the lowest and highest heightmap values, border zeros included.
            MinHeight = float.MaxValue;
            MaxHeight = float.MinValue;
            for (int z = 0; z < _zDim; z++)
            {
                for (int x = 0; x < _xDim; x++)
                {
                    var height = Get(x,z);
                    MinHeight = Mathf.Min(MinHeight, height);
                    MaxHeight = Mathf.Max(MaxHeight, height);
                }
            }

            if (!TryGetComponent<MeshFilter>(out var meshfilter))
            {
                meshfilter = gameObject.AddComponent<MeshFilter>();
            }
            
            // The material is copied from the prefab only when the renderer is created here; an
            // existing renderer keeps its own material.
            if (!TryGetComponent<MeshRenderer>(out var meshRenderer))
            {
                meshRenderer = gameObject.AddComponent<MeshRenderer>();
                meshRenderer.sharedMaterial = CloudSurfacePrefab.GetComponent<MeshRenderer>().sharedMaterial;
            }
            
            var mesh = HeightmapToMesh.GenerateMesh(_heightmap, _xDim, GridSize, VertexErrorThreshold);

            meshfilter.mesh = mesh;

            // Walks children from the last index, so a removal doesn't shift indices still to be
            // visited. DestroyImmediate removes each child at once, which also works in edit mode.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(transform.GetChild(i).gameObject);    
            }
            
            Debug.Log($"Generated mesh with {mesh.triangles.Length / 3} triangles.");
        }

        (int, int) CoordOf(Vector3 point)
        {
            // Converts a world point to the nearest grid cell relative to the origin; a point 12
            // units past the origin in x with grid size 5 maps to x cell 2.
            point -= transform.position;
            
            return (
                Mathf.RoundToInt(point.x / GridSize),
                Mathf.RoundToInt(point.z / GridSize)
            );
        }

        float Get(int x, int z)
        {
            // Row-major layout: with _xDim 129, cell (3, 2) is index 3 + 2 * 129 = 261.
            return _heightmap[x + z * _xDim];
        }

        void Set(int x, int z, float height)
        {
            _heightmap[x + z * _xDim] = height;
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Ixbelor.Utils
{
    /// <summary>
    /// Turns a square heightmap of (2^n + 1)^2 samples into a mesh of right triangles that are
    /// split only where the surface departs from them by more than errorThreshold (a right
    /// triangulated irregular network, so neighbouring triangles never leave cracks).
    /// </summary>
    public static class HeightmapToMesh
    {
        public static Mesh GenerateMesh(float[] heights, int xDim, float gridSize, float errorThreshold)
        {
            var errors = ComputeErrors(heights, xDim);
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            var vertexIndex = new Dictionary<int, int>();
            int max = xDim - 1;

            int Vertex(int x, int z)
            {
                int key = z * xDim + x;
                if (!vertexIndex.TryGetValue(key, out var index))
                {
                    index = vertexIndex[key] = vertices.Count;
                    vertices.Add(new Vector3(x * gridSize, heights[key], z * gridSize));
                }

                return index;
            }

            // Splits a triangle at the middle of its hypotenuse a-b while the error there is too
            // large, and emits the leaves facing up.
            void Emit(int ax, int az, int bx, int bz, int cx, int cz)
            {
                int mx = (ax + bx) / 2, mz = (az + bz) / 2;
                if (Math.Abs(ax - cx) + Math.Abs(az - cz) > 1 && errors[mz * xDim + mx] > errorThreshold)
                {
                    Emit(cx, cz, ax, az, mx, mz);
                    Emit(bx, bz, cx, cz, mx, mz);
                    return;
                }

                bool facesUp = (bz - az) * (cx - ax) - (bx - ax) * (cz - az) > 0;
                triangles.Add(Vertex(ax, az));
                triangles.Add(facesUp ? Vertex(bx, bz) : Vertex(cx, cz));
                triangles.Add(facesUp ? Vertex(cx, cz) : Vertex(bx, bz));
            }

            Emit(0, 0, max, max, max, 0);
            Emit(max, max, 0, 0, 0, max);

            var mesh = new Mesh();
            if (vertices.Count > 65535) mesh.indexFormat = IndexFormat.UInt32;
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            return mesh;
        }

        /// <summary>
        /// For every hypotenuse midpoint, the largest height error of the triangles split there and
        /// of all their smaller triangles, filled from the smallest triangles up.
        /// </summary>
        private static float[] ComputeErrors(float[] heights, int size)
        {
            int tileSize = size - 1;
            int numTriangles = tileSize * tileSize * 2 - 2;
            int numParentTriangles = numTriangles - tileSize * tileSize;
            var errors = new float[size * size];

            for (int i = numTriangles - 1; i >= 0; i--)
            {
                // The bits of i + 2 walk from one of the two root triangles down to this one.
                int id = i + 2;
                int ax = 0, az = 0, bx = 0, bz = 0, cx = 0, cz = 0;
                if ((id & 1) == 1)
                    bx = bz = cx = tileSize;
                else
                    ax = az = cz = tileSize;

                while ((id >>= 1) > 1)
                {
                    int midX = (ax + bx) / 2, midZ = (az + bz) / 2;
                    if ((id & 1) == 1)
                    {
                        bx = ax; bz = az; ax = cx; az = cz;
                    }
                    else
                    {
                        ax = bx; az = bz; bx = cx; bz = cz;
                    }

                    cx = midX; cz = midZ;
                }

                int mx = (ax + bx) / 2, mz = (az + bz) / 2;
                int middle = mz * size + mx;
                float interpolated = (heights[az * size + ax] + heights[bz * size + bx]) / 2f;
                float error = Math.Max(errors[middle], Math.Abs(interpolated - heights[middle]));
                if (i < numParentTriangles)
                {
                    error = Math.Max(error, errors[(az + cz) / 2 * size + (ax + cx) / 2]);
                    error = Math.Max(error, errors[(bz + cz) / 2 * size + (bx + cx) / 2]);
                }

                errors[middle] = error;
            }

            return errors;
        }
    }
}

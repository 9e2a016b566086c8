/*
 * Merges many mesh renderers into one mesh, then folds together submeshes that share a material.
 * CombineMeshes makes one submesh per material slot, transformed by refTransform, and returns the
 * matching material list. CombineSubmeshes takes such a mesh and list and compacts the list in
 * place, removing duplicates. It then merges the triangles so that each remaining material owns a
 * single submesh. CombineSubmeshes relies on submesh i matching material i, and CombineMeshes
 * output has that layout.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace PlantsGame {
    public static class MeshCombiner {
        public static Mesh CombineMeshes(ICollection<MeshRenderer> renderers, Matrix4x4 refTransform, out List<Material> allMaterials) {
            allMaterials = new List<Material>();
            var combineInstances = new List<CombineInstance>();
            int totalVertexCount = 0;
            foreach (MeshRenderer meshRenderer in renderers) {
                // Renderers without a mesh filter or mesh are skipped and add no materials, which
                // keeps the material list aligned with the combine instances.
                if (!meshRenderer.TryGetComponent(out MeshFilter meshFilter) ||
                    meshFilter.sharedMesh == null) {
                    continue;
                }

                var  mesh               = meshFilter.sharedMesh;
                Material[] rendererMaterials = meshRenderer.sharedMaterials;
                // refTransform is applied after the renderer's world matrix, so combined vertices
                // end up in whatever space refTransform maps world space into.
                Matrix4x4  rendTransform           = refTransform * meshRenderer.transform.localToWorldMatrix;
                for (int i = 0; i < rendererMaterials.Length; i++) {
                    // Counted once per slot because each slot's CombineInstance brings the whole
                    // vertex set along; a 40,000-vertex mesh with two slots counts as 80,000.
                    totalVertexCount += mesh.vertexCount;
                    Material submeshMaterial = rendererMaterials[i];
                    allMaterials.Add(submeshMaterial);
                    combineInstances.Add(new CombineInstance {
                        mesh        = mesh,
                        subMeshIndex = (i < mesh.subMeshCount) ? i : 0,
                        transform   = rendTransform
                    });
                }
            }

            // Assemble the submeshes into a combined mesh.
            var combinedMesh = new Mesh();
            // 16-bit indices cannot address more than 65,536 vertices, so larger totals switch to
            // 32-bit indices.
            if (totalVertexCount > 65_535) {
                combinedMesh.indexFormat = IndexFormat.UInt32;
            }
            // false keeps one submesh per CombineInstance, in the same order as allMaterials.
            combinedMesh.CombineMeshes(combineInstances.ToArray(), false);

            return combinedMesh;
        }

        /// <summary>
        /// Expects at least as many materials as submeshes. For example, materials [A, B, A, C] map
        /// to [0, 1, 0, 2], the list becomes [A, B, C], and submeshes 0 and 2 merge into the new
        /// submesh 0.
        /// </summary>
        public static void CombineSubmeshes(Mesh mesh, ref List<Material> materials) {
            int subMeshCount = mesh.subMeshCount;
            var materialsMap = new int[materials.Count];
            int newMaterialsCount = 0;
            // Build a table of materials that can be reindexed to align submeshes with materials again.
            for (var i = 0; i < materials.Count; i++) {
                Material material = materials[i];
                // Only the first newMaterialsCount entries, which are already compacted, are
                // searched, so a material's first occurrence fixes its index.
                int materialIndex = materials.IndexOf(material, 0, newMaterialsCount);
                if (materialIndex > -1) {
                    materialsMap[i] = materialIndex;
                }
                else {
                    // Writing into the front while scanning is sound because i is always at or
                    // beyond newMaterialsCount.
                    materials[newMaterialsCount] = material;
                    materialsMap[i] = newMaterialsCount;
                    newMaterialsCount++;
                }
            }

            // Cut extra materials that weren't being used.
            materials.RemoveRange(newMaterialsCount, materials.Count - newMaterialsCount);

            var perMaterialTriangles = new List<List<int>>();
            for (var i = 0; i < subMeshCount; i++) {
                int materialIndex = materialsMap[i];
                // New indices first appear in increasing order, so adding one list whenever
                // materialIndex reaches the count is enough.
                if (materialIndex >= perMaterialTriangles.Count) {
                    perMaterialTriangles.Add(new List<int>());
                }
                perMaterialTriangles[materialIndex].AddRange(mesh.GetTriangles(i));
            }
            // Lowering subMeshCount drops the old trailing submeshes, and the kept ones are
            // overwritten with the merged triangles.
            mesh.subMeshCount = perMaterialTriangles.Count;
            for (var i = 0; i < perMaterialTriangles.Count; i++) {
                List<int> materialTriangles = perMaterialTriangles[i];
                mesh.SetTriangles(materialTriangles, i);
            }
        }
    }
}

/*
 * Lets static helpers give a renderer one material in every slot. The scene component copies its
 * two inspector materials into static fields on Awake, and both helpers read those fields, so they
 * depend on that Awake having run.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame
{
    public class BlockMaterialCache : MonoBehaviour
    {
        [FormerlySerializedAs("SandboxDefaultMaterial")]
        public Material BlockSpawnButtonMaterial;
        [FormerlySerializedAs("SandboxRevealMaterial")]
        public Material BlockRevealerMaterial;

        private static Material _blockSpawnButtonMaterial;
        private static Material _blockRevealerMaterial;

        private void Awake()
        {
            _blockSpawnButtonMaterial = BlockSpawnButtonMaterial;
            _blockRevealerMaterial = BlockRevealerMaterial;
        }
        
        public static void SetBlockSpawnButtonMaterials(MeshRenderer renderer, Block blockPrefab)
        {
            // Reading sharedMaterials returns a new array, so overwriting its slots leaves the
            // prefab untouched while keeping its slot count.
            var materials = blockPrefab.Renderer.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i] = _blockSpawnButtonMaterial;
            }
            renderer.sharedMaterials = materials;
        }
        
        public static void SetBlockRevealerMaterials(MeshRenderer renderer, Block blockPrefab)
        {
            // Same as above, but every slot gets the revealer material.
            var materials = blockPrefab.Renderer.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i] = _blockRevealerMaterial;
            }
            renderer.sharedMaterials = materials;
        }
    }
}

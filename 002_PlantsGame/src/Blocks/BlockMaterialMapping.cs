/*
 * Asset that pairs keyword strings with materials and holds a default material; instances are
 * created from the editor's asset menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PlantsGame.Blocks
{
    [CreateAssetMenu(menuName = "Ixbelor/BlockMaterialMapping")]
    public class BlockMaterialMapping : ScriptableObject
    {
        public Material DefaultMaterial;
        public List<Entry> Entries;

        [System.Serializable]
        public class Entry
        {
            public string Keyword;
            public Material Material;
        }
    }
}

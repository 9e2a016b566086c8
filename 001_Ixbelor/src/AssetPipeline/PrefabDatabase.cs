/*
 * A ScriptableObject asset that holds a list of folder strings and the id-keyed entries that
 * PrefabDatabaseView reads.
 */
namespace Ixbelor.AssetPipeline
{
    using UnityEngine;
    using System.Collections.Generic;

    [CreateAssetMenu(menuName = "Ixbelor/PrefabDatabase", order = 0)]
    public class PrefabDatabase : ScriptableObject
    {
        public List<string> Folders;
        public List<DatabaseEntry> Entries = new();
    }
}

/*
 * A serializable record that pairs a numeric Id and a Name with any Unity object as its value.
 */
namespace Ixbelor.AssetPipeline
{
    using System;
    using UnityEngine;
    using Object = UnityEngine.Object;

    [Serializable]
    public class DatabaseEntry
    {
        public uint Id;
        public string Name;
        public Object Value;
    }
}

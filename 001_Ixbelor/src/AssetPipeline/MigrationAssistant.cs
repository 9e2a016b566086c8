/*
 * Copies serializable field values from one object onto another by round-tripping them through
 * Unity's JSON utility.
 */
namespace Ixbelor.AssetPipeline
{
    using UnityEngine;

    public static class MigrationAssistant
    {
        public static void MigrateProperties(object source, object target)
        {
            var json = JsonUtility.ToJson(source);
            // Only fields that appear in the JSON are overwritten; other target fields keep their
            // current values.
            JsonUtility.FromJsonOverwrite(json, target);
        }
    }
}

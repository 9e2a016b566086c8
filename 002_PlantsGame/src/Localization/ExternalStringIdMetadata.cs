/*
 * Metadata for string table entries that holds per-platform string ids for Xbox and Steam as two
 * plain serialized text fields.
 */
using System;
using UnityEngine.Localization;
using UnityEngine.Localization.Metadata;

namespace PlantsGame.Localization
{
    [Serializable]
    [Metadata(AllowedTypes = MetadataType.StringTableEntry)]
    [DisplayName("External String Ids")]
    public class ExternalStringIdMetadata : IMetadata
    {
        public string XboxStringId;
        public string SteamStringId;
    }
}

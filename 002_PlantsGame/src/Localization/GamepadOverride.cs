/*
 * An entry override that, while a gamepad is the active input, redirects a localized string or
 * asset lookup to the table and entry set in the serialized field. Otherwise it leaves the
 * original entry in use.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Metadata;
using UnityEngine.Localization.Tables;

namespace PlantsGame.Localization
{
    [Serializable]
    [Metadata(AllowedTypes = MetadataType.StringTableEntry | MetadataType.AssetTableEntry)]
    public class GamepadOverride : IEntryOverride
    {
        [SerializeField]
        private LocalizedString _override = new LocalizedString();

        public EntryOverrideType GetOverride(out TableReference tableReference, out TableEntryReference tableEntryReference)
        {
            if (Main.InputHandler.UsingGamepad)
            {
                tableReference = _override.TableReference;
                tableEntryReference = _override.TableEntryReference;
                return EntryOverrideType.TableAndEntry;
            }

            // Default references together with None keep the lookup on the entry itself.
            tableReference = default;
            tableEntryReference = default;
            return EntryOverrideType.None;
        }
    }
}

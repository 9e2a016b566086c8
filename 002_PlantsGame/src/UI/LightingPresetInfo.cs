/*
 * Groups a lighting preset with an integer index and a localized display string into a read-only
 * value type; the constructor sets all three fields once and they cannot change afterwards.
 */
using System;
using PlantsGame.Lighting;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    internal readonly struct LightingPresetInfo
    {
        public readonly ILightingPreset Preset;
        public readonly int Index;
        public readonly LocalizedString DisplayString;

        public LightingPresetInfo(ILightingPreset preset, int index, LocalizedString displayString)
        {
            Preset = preset;
            Index = index;
            DisplayString = displayString;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using PlantsGame.Lighting;
using PlantsGame.Saving;
using UnityEngine;

namespace PlantsGame.UI
{
    /// <summary>
    /// Photo mode side window, on the same object as its Window. The lighting selector steps
    /// through the lighting that was on when photo mode opened, the built-in presets and the
    /// player's custom presets. Editing a colour while a preset that is not custom is shown copies
    /// it into the first custom slot first. PhotoMode saves the custom presets when it closes.
    /// </summary>
    public class WindowPhotoMode : MonoBehaviour
    {
        [SerializeField] private TabManager _tabs;
        [SerializeField] private OptionsDisplayLightingPreset _presetSelector;
        [SerializeField] private List<LightingPresetBuiltIn> _builtInPresets;
        [SerializeField] private int _numCustomPresets = 3;
        [SerializeField] private OptionsDisplayColor _sunColor;
        [SerializeField] private OptionsDisplayColor _fogColor;
        /// <summary>
        /// One swatch for each of LightingPresetCustom.SkyColorKeyLocs.
        /// </summary>
        [SerializeField] private OptionsDisplayColor[] _skyColors;

        private readonly List<LightingPresetInfo> _presets = new List<LightingPresetInfo>();
        private List<LightingPresetCustom> _customPresets;
        private int _selected;
        private bool _showingPreset;

        private Window _window;

        public TabManager Tabs => _tabs;

        /// <summary>
        /// Read on first use, since PhotoMode may come before this object's Awake when the window
        /// was hidden before it woke.
        /// </summary>
        public Window Window => _window != null ? _window : _window = GetComponent<Window>();

        private void Awake()
        {
            // The list is built on the first opening of each photo mode session; reopening after
            // the colour picker or hidden UI keeps the selection.
            Window.Opened += _ =>
            {
                if (_presets.Count == 0)
                {
                    BuildPresetList();
                }
            };

            _presetSelector.ValueChanged += step => Select((_selected + step + _presets.Count) % _presets.Count);
            _sunColor.ValueChanged += c => Edit(p => p.SunLightColorFilter = c);
            // The swatch has no alpha, so the preset's fog alpha is kept.
            _fogColor.ValueChanged += c => Edit(p => p.FogColor = new Color(c.r, c.g, c.b, p.FogColor.a));
            for (var i = 0; i < _skyColors.Length; i++)
            {
                var index = i;
                _skyColors[i].ValueChanged += c => Edit(p => p.SetSkyColor(index, c));
            }
        }

        /// <summary>
        /// Stores the custom presets in the global progress, and makes the next photo mode session
        /// start from the lighting that is on then.
        /// </summary>
        public void SaveCustomPresets()
        {
            GlobalProgress.SaveLightingPresets(_customPresets);
            _presets.Clear();
        }

        /// <summary>
        /// Saved custom presets are read once; missing slots start as copies of the built-ins.
        /// </summary>
        private void BuildPresetList()
        {
            if (_customPresets == null)
            {
                _customPresets = GlobalProgress.LightingPresets
                    .Select(data => new LightingPresetCustom(data, LightingPresetSource.Unknown))
                    .ToList();
                for (var i = _customPresets.Count; i < _numCustomPresets; i++)
                {
                    _customPresets.Add(new LightingPresetCustom(_builtInPresets[i % _builtInPresets.Count]));
                }
            }

            if (Main.LightingSystem.Current != null)
            {
                _presets.Add(new LightingPresetInfo(Main.LightingSystem.Current, 0, Configs.Strings.LightingPresetCurrent));
            }

            for (var i = 0; i < _builtInPresets.Count; i++)
            {
                _presets.Add(new LightingPresetInfo(_builtInPresets[i], i, Configs.Strings.LightingPresetBuiltIn));
            }

            for (var i = 0; i < _customPresets.Count; i++)
            {
                _presets.Add(new LightingPresetInfo(_customPresets[i], i, Configs.Strings.LightingPresetCustom));
            }

            Select(0);
        }

        private void Select(int index)
        {
            _selected = index;
            Main.LightingSystem.FadeTo(_presets[index].Preset, 0.5f);
            ShowPreset();
        }

        /// <summary>
        /// Writing the swatches raises their ValueChanged, which the flag keeps from editing.
        /// </summary>
        private void ShowPreset()
        {
            var info = _presets[_selected];
            _presetSelector.SetLabel(info.DisplayString.GetLocalizedString(info.Index + 1));
            _presetSelector.SetPreview(info.Preset);

            _showingPreset = true;
            // Shown as the custom copy holds it (SetFrom), so an edit keeps the sun's brightness.
            _sunColor.Value = info.Preset.SunLightColorFilter * (info.Preset.SunIntensity / _customPresets[0].SunIntensity);
            _fogColor.Value = info.Preset.FogColor;
            for (var i = 0; i < _skyColors.Length; i++)
            {
                _skyColors[i].Value = info.Preset.SkyColor(LightingPresetCustom.SkyColorKeyLocs[i]);
            }
            _showingPreset = false;
        }

        private void Edit(Action<LightingPresetCustom> change)
        {
            if (_showingPreset)
            {
                return;
            }

            var preset = _presets[_selected].Preset as LightingPresetCustom;
            if (preset == null || !_customPresets.Contains(preset))
            {
                preset = _customPresets[0];
                preset.SetFrom(_presets[_selected].Preset);
                _selected = _presets.FindIndex(p => p.Preset == preset);
            }

            change(preset);
            ShowPreset();
            Main.LightingSystem.SetTo(preset);
        }
    }
}

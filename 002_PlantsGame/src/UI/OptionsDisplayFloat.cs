using System;
using static PlantsGame.Configs;
using FMODUnity;
using PlantsGame.PlayerOptions;
using UnityEngine;
using UnityEngine.UI;

namespace PlantsGame.UI {
    /// <summary>
    /// Slider for a float option whose range comes from the setting's Min and Max.
    /// </summary>
    public class OptionsDisplayFloat : OptionsDisplay<OptionFloat> {
        [SerializeField] private Slider _slider;
        private OptionFloat _boundSetting;
        
        public event Action<float> ValueChanged;
    
        public float MinValue{
            get => this._slider.minValue;
            set => this._slider.minValue = value;
        }
    
        public float MaxValue{
            get => this._slider.maxValue;
            set => this._slider.maxValue = value;
        }

        public float Value {
            get => this._slider.value;
            set => this._slider.value = value;
        }

        protected override void Bind() {
            // Setting may be cleared after binding; the slider then still works and raises
            // ValueChanged, but stores nothing. A setting assigned again takes the setting handler
            // over from the old one; the slider listener acts on the current setting, so it is
            // added only once.
            if(this._boundSetting != null) {
                this._boundSetting.ValueChanged -= SetSliderValue;
            } else {
                // This listener runs for every slider change, including ones written back from
                // Setting, so the click sound plays on those too.
                this._slider.onValueChanged.AddListener(v => {
                    RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
                    if(this.Setting) {
                        this.Setting.Value = v;
                    }
                    ValueChanged?.Invoke(v);
                });
            }
            this._boundSetting = this.Setting;
            if(this.Setting) {
                this.Setting.ValueChanged += SetSliderValue;
            }
        }

        private void SetSliderValue(float value) {
            this._slider.value = value;
        }

        protected override void SetUp() {
            if(this.Setting != null) {
                // The range is set before the value so the value is clamped to the setting's
                // limits, not to the slider's old ones.
                this.MinValue = this.Setting.Min;
                this.MaxValue = this.Setting.Max;
                this._slider.value = Application.isPlaying ? this.Setting.Value : this.Setting.DefaultValue;
            }
        }
    }
}

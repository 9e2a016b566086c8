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
            // Setting may be unassigned; the slider then still works and raises ValueChanged, but
            // stores nothing.
            if(this.Setting) {
                this.Setting.ValueChanged += f => this._slider.value = f;
            }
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

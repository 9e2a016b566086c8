using UnityEngine;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    /// <summary>
    /// Hue, saturation and value sliders (0..1) that edit the bound colour swatch live while the
    /// picker is open. Submitting on a slider closes the picker and keeps the colour.
    /// </summary>
    public class WindowColorPicker : MonoBehaviour
    {
        [SerializeField] private Slider _hue;
        [SerializeField] private Slider _saturation;
        [SerializeField] private Slider _value;
        [SerializeField] private RawImage _preview;

        private OptionsDisplayColor _bound;
        private bool _settingSliders;

        private Window _window;

        /// <summary>
        /// Read on first use, since callers may come before this object's Awake when the window
        /// was hidden before it woke.
        /// </summary>
        public Window Window => _window != null ? _window : _window = GetComponent<Window>();

        private void Awake()
        {
            _hue.onValueChanged.AddListener(_ => HandleSliderChanged());
            _saturation.onValueChanged.AddListener(_ => HandleSliderChanged());
            _value.onValueChanged.AddListener(_ => HandleSliderChanged());
            Window.Closed += _ => _bound = null;
        }

        /// <summary>
        /// Opens the picker on the swatch's colour; every slider change is written back to it.
        /// </summary>
        public void Bind(OptionsDisplayColor display)
        {
            Color.RGBToHSV(display.Value, out var h, out var s, out var v);
            // Setting the sliders raises their change events, which must not write back yet.
            _settingSliders = true;
            _hue.value = h;
            _saturation.value = s;
            _value.value = v;
            _settingSliders = false;

            _preview.color = display.Value;
            _bound = display;
            Window.Open();
        }

        public void OnSliderSubmit(ColorPickerSlider slider)
        {
            Window.Close();
        }

        private void HandleSliderChanged()
        {
            if (_settingSliders || _bound == null)
            {
                return;
            }

            var color = Color.HSVToRGB(_hue.value, _saturation.value, _value.value);
            _preview.color = color;
            _bound.Value = color;
        }
    }
}

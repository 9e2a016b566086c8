/*
 * Shows a boolean option as a pair of on and off labels and keeps it in step with its OptionBool
 * setting. Horizontal moves, clicks and submits flip IsOn, which restyles the labels and, only on
 * a real change, raises ValueChanged. Bind turns that event into a write to Setting.Value and
 * sends the setting's own ValueChanged back through SetIsOn, where an unchanged value raises
 * nothing and the round trip ends.
 */
using System;
using static PlantsGame.Configs;
using FMODUnity;
using PlantsGame.PlayerOptions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PlantsGame.UI {
    public class OptionsDisplayBool : 
        OptionsDisplay<OptionBool>, 
        IMoveHandler,
        IPointerClickHandler, //required interface when using the OnPointerClick method.
        ISubmitHandler //required interface when using the OnSubmit method.
    {
        [SerializeField] private Selectable _selectable;

        [SerializeField] private TMP_Text _onLabel;

        [SerializeField] private TMP_Text _offLabel;

        [SerializeField] Color _selectedColor;
        [SerializeField] Color _unselectedColor;

        private bool _isOn = false;
        private OptionBool _boundSetting;
        public event Action<bool> ValueChanged;
        
        private bool IsOn {
            get => _isOn;
            // Both labels are restyled on every set, not only on a change, so assigning the
            // current value still refreshes the display: the selected label gets the selected
            // color and bold, the other gets the unselected color and normal style.
            set {
                if(_isOn != value) {
                    _isOn = value;
                    this.ValueChanged?.Invoke(value);
                }
                _onLabel.color = _isOn ? _selectedColor :  _unselectedColor;
                _onLabel.fontStyle = _isOn ? FontStyles.Bold : FontStyles.Normal;
                
                _offLabel.color = _isOn ? _unselectedColor : _selectedColor;
                _offLabel.fontStyle = _isOn ? FontStyles.Normal : FontStyles.Bold;
            }
        }
        
        public void OnMove(AxisEventData eventData) {
            if(!_selectable.IsActive() || !_selectable.IsInteractable()) {
                return;
            }
            
            // Right and Left both flip the value, since there are only two states; Up and Down
            // fall through, so ordinary navigation leaves the option alone.
            switch (eventData.moveDir) {
                case MoveDirection.Right:
                    this.IsOn = !this.IsOn;
                    RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
                    break;
                case MoveDirection.Left:
                    this.IsOn = !this.IsOn;
                    RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
                    break;
            }
        }

        public void OnPointerClick(PointerEventData eventData) {
            RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
            this.IsOn = !this.IsOn;
        }

        public void OnSubmit(BaseEventData eventData) {
            RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
            this.IsOn = !this.IsOn;
        }

        protected override void Bind() {
            // A setting assigned again takes the setting handler over from the old one; the
            // display's own handler writes to the current setting, so it is added only once.
            if(this._boundSetting != null) {
                this._boundSetting.ValueChanged -= SetIsOn;
            } else {
                this.ValueChanged += v => this.Setting.Value = v;
            }
            this._boundSetting = this.Setting;
            this.Setting.ValueChanged += SetIsOn;
        }

        /// <summary>
        /// This is a named handler rather than a lambda so Bind can unsubscribe it from a
        /// previously bound setting.
        /// </summary>
        private void SetIsOn(bool value) {
            this.IsOn = value;
        }

        protected override void SetUp() {
            // Outside play mode the default value is shown instead of the stored one.
            this.IsOn = Application.isPlaying ? this.Setting.Value : this.Setting.DefaultValue;
        }
    }
}

/*
 * Cycles through an OptionMulti setting's entries, shows the selected entry's localized
 * description and keeps the selection in step with the setting. The selection is an index into
 * Setting.Options, but ValueChanged and OptionValue deal in each entry's Value. Bind therefore
 * stores and receives entry values, while moves, clicks, submits and the arrow buttons step the
 * index. The description subscription follows the selected entry through the Index setter and is
 * suspended between OnDisable and OnEnable.
 */
using System;
using static PlantsGame.Configs;
using FMODUnity;
using PlantsGame.PlayerOptions;
using TMPro;
using Ixbelor.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace PlantsGame.UI {
    public class OptionsDisplayMulti :
        OptionsDisplay<OptionMulti>,
        IMoveHandler,
        ISubmitHandler,
        IPointerClickHandler {
        [SerializeField] private Selectable _selectable;
        [SerializeField] private Button _buttonNext;
        [SerializeField] private Button _buttonPrev;
        [SerializeField] private TMP_Text _display;
        private LocalizedString _currentOptionLocalizedDescription;

        private int _index;
        private OptionMulti _boundSetting;
        public event Action<int> ValueChanged;

        private int Index {
            get => this._index;
            set {
                // Options must hold at least one entry, since the count is the modulo divisor.
                // With 4 options, a step from 0 down to -1 wraps to 3, and a step from 3 up to 4
                // wraps to 0.
                int count = this.Setting.Options.Count;
                value = (value + count) % count;
                if(this._index != value) {
                    this._index = value;
                    // This reports the entry's Value, not the index, and that value is what Bind
                    // writes to the setting.
                    this.ValueChanged?.Invoke(this.OptionValue);
                }
                // The old description subscription is removed on every set, after the change, whose
                // round trip through Setting sets the index again, and the new one added while
                // enabled (OnEnable adds it otherwise), so exactly one description drives the
                // label, even when the index is unchanged.
                if(this._currentOptionLocalizedDescription != null) {
                    this._currentOptionLocalizedDescription.StringChanged -= UpdateOptionDescription;
                }
                this._currentOptionLocalizedDescription = this.Setting.Options[value].LocalizedDescription;
                if(this.isActiveAndEnabled) {
                    this._currentOptionLocalizedDescription.StringChanged += UpdateOptionDescription;
                }
            }
        }

        public int OptionValue {
            // Maps the current index to that entry's Value; with entries valued 10, 20 and 30 and
            // index 1, this returns 20.
            get => this.Setting.Options[this.Index].Value;
            set {
                // Searches the entries for the requested Value, so setting 30 in that example
                // moves the index to 2; an unknown value logs an error and leaves the selection as
                // it was.
                int optionIndex = this.Setting.Options.IndexOf(o => o.Value == value, 0);
                if(optionIndex > -1) {
                    this.Index = optionIndex;
                    return;
                }
                Debug.LogError($"Trying to set unknown value {value} to {name}");
            }
        }

        protected override void OnEnable() {
            base.OnEnable();
            // The Index setter only subscribes the description while enabled, so it is
            // resubscribed here and the label resumes following the selected entry's localized
            // text.
            if(_currentOptionLocalizedDescription != null) {
                _currentOptionLocalizedDescription.StringChanged += UpdateOptionDescription;
            }
        }
        protected override void OnDisable() {
            base.OnDisable();
            if(_currentOptionLocalizedDescription != null) {
                _currentOptionLocalizedDescription.StringChanged -= UpdateOptionDescription;
            }
        }
        
        public void OnMove(AxisEventData eventData) {
            if(!_selectable.IsActive() || !_selectable.IsInteractable()) {
                return;
            }
            
            switch (eventData.moveDir) {
                case MoveDirection.Left:
                    RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
                    this.Index--;
                    break;
                case MoveDirection.Right:
                    RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
                    this.Index++;
                    break;
            }
        }

        public void OnPointerClick(PointerEventData eventData) {
            RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
            this.Index++;
        }

        public void OnSubmit(BaseEventData eventData) {
            RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
            this.Index++;
        }

        private void UpdateOptionDescription(string value) {
            this._display.text = value;
        }

        protected override void SetUp()
        {
            // This goes through OptionValue and so through the Index setter, which attaches the
            // description even when the loaded entry is already at index 0 and no ValueChanged
            // fires. Outside play mode the default is shown.
            this.OptionValue = Application.isPlaying ? this.Setting.Value : this.Setting.DefaultValue;
        }

        protected override void Bind() {
            // Setting and display update each other; Index raises ValueChanged only on a real
            // change, which ends the round trip. A setting assigned again takes the setting
            // handler over from the old one; the other handlers act on the current setting, so
            // they are added only once.
            if(this._boundSetting != null) {
                this._boundSetting.ValueChanged -= SetOptionValue;
            } else {
                this.ValueChanged += v => this.Setting.Value = v;
                this._buttonNext.onClick.AddListener(() => {
                    RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
                    this.Index++;
                });
                this._buttonPrev.onClick.AddListener(() => {
                    RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
                    this.Index--;
                });
            }
            this._boundSetting = this.Setting;
            this.Setting.ValueChanged += SetOptionValue;
        }

        /// <summary>
        /// This is a named handler so Bind can remove it from a previously bound setting; it turns
        /// the setting's entry value back into an index.
        /// </summary>
        private void SetOptionValue(int value) {
            this.OptionValue = value;
        }
    }
}

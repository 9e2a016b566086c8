/*
 * Cycles through the setting's locales and reports the chosen locale code. Moves, clicks, submits
 * and the two arrow buttons step Index, whose setter wraps around the list and, on a real change,
 * raises ValueChanged with that locale's code; Bind writes the code into Setting.Value. Changes
 * that come from the setting go through SetIndexFromCode, which writes _index directly and so
 * raises nothing back.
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
    public class OptionsDisplayLanguage :
        OptionsDisplay<OptionLanguage>,
        IMoveHandler,
        ISubmitHandler,
        IPointerClickHandler {
        [SerializeField] private Selectable _selectable;
        [SerializeField] private Button _buttonNext;
        [SerializeField] private Button _buttonPrev;
        [SerializeField] private TMP_Text _display;
        
        private int _index;
        private OptionLanguage _boundSetting;
        public event Action<string> ValueChanged;

        private int Index {
            get => this._index;
            set {
                // Locales must hold at least one entry, since the count is the modulo divisor.
                // Adding count first wraps a step below zero: with 3 locales, -1 becomes 2 and 3
                // becomes 0.
                int count = this.Setting.Locales.Count;
                value = (value + count) % count;
                if(this._index != value) {
                    string code = this.Setting.Locales[value].Identifier.Code;
                    this._index = value;
                    this.ValueChanged?.Invoke(code);
                }
            }
        }
        
        public void OnMove(AxisEventData eventData) {
            if(!_selectable.IsActive() || !_selectable.IsInteractable()) {
                return;
            }
            
            // Left steps back and Right steps forward; other directions are ignored.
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

        /// <summary>
        /// A click or submit always advances, wrapping from the last locale to the first.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) {
            RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
            this.Index++;
        }

        public void OnSubmit(BaseEventData eventData) {
            RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
            this.Index++;
        }

        protected override void SetUp() {
            // This writes the field directly, so loading the stored code raises no ValueChanged
            // and writes nothing back to the setting.
            this._index = this.Setting.Locales.IndexOf(l => l.Identifier.Code == this.Setting.Value, 0);
        }

        protected override void Bind() {
            // A setting assigned again takes the setting handler over from the old one; the other
            // handlers act on the current setting, so they are added only once.
            if(this._boundSetting != null) {
                this._boundSetting.ValueChanged -= SetIndexFromCode;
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
            this.Setting.ValueChanged += SetIndexFromCode;
        }

        /// <summary>
        /// This bypasses the Index setter so a change made by the setting is not echoed back into
        /// it.
        /// </summary>
        private void SetIndexFromCode(string code) {
            this._index = this.Setting.Locales.IndexOf(l => l.Identifier.Code == code, 0);
        }
    }
}

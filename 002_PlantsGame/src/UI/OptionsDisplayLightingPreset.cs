/*
 * Steps through lighting presets without holding a selection itself. The arrow buttons, horizontal
 * moves, clicks and submits each raise ValueChanged with a step of +1 or -1, which leaves the
 * choice to the listener; the result can be shown through SetLabel and SetPreview.
 */
using System;
using static PlantsGame.Configs;
using FMODUnity;
using PlantsGame.Lighting;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PlantsGame.UI {
    public class OptionsDisplayLightingPreset :
        MonoBehaviour,
        IMoveHandler,
        ISubmitHandler,
        IPointerClickHandler {
        [SerializeField] private Selectable _selectable;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private RawImage _image;
        [SerializeField] private Button _buttonNext;
        [SerializeField] private Button _buttonPrev;
        
        public event Action<int> ValueChanged;

        /// <summary>
        /// The button listeners are added in Awake, which runs once per component, so they do not
        /// pile up across enable cycles.
        /// </summary>
        private void Awake() {
            this._buttonNext.onClick.AddListener(() => {
                RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
                this.ValueChanged?.Invoke(1);
            });
            this._buttonPrev.onClick.AddListener((() => {
                RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
                this.ValueChanged?.Invoke(-1);
            }));
        }

        public void SetPreview(ILightingPreset preset) {
            // Only the preset's preview texture is used; the label is set separately through
            // SetLabel.
            this._image.texture = preset.PreviewTexture;
        }
        
        public void SetLabel(string label) {
            this._label.text = label;
        }
        
        public void OnMove(AxisEventData eventData) {
            if(!_selectable.IsActive() || !_selectable.IsInteractable()) {
                return;
            }
            // Right sends +1 and Left sends -1; vertical moves raise nothing, so normal navigation
            // passes by.
            switch (eventData.moveDir) {
                case MoveDirection.Right:
                    RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
                    this.ValueChanged?.Invoke(1);
                    break;
                case MoveDirection.Left:
                    RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
                    this.ValueChanged?.Invoke(-1);
                    break;
            }
        }

        /// <summary>
        /// Clicks and submits always step forward by one.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) {
            RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
            this.ValueChanged?.Invoke(1);
        }

        public void OnSubmit(BaseEventData eventData) {
            RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
            this.ValueChanged?.Invoke(1);
        }
    }
}

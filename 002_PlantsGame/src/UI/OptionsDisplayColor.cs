/*
 * Holds an opaque color for an option, mirrors it on a preview image, and hands itself to the
 * shared color picker when clicked or submitted while interactable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PlantsGame.UI {
    public class OptionsDisplayColor : 
        MonoBehaviour,
        IPointerClickHandler, ISubmitHandler {
        [SerializeField] private Selectable _selectable;
        [SerializeField] private RawImage _preview;
        
        private Color _value;
        public event Action<Color> ValueChanged;

        public Color Value {
            get => this._value;
            set {
                // Alpha is forced to 1 before the comparison, so a color that differs only in
                // alpha counts as unchanged; it neither updates the preview nor raises
                // ValueChanged.
                value.a = 1f;
                if(this._value != value) {
                    this._value = value;
                    this._preview.color = value;
                    this.ValueChanged?.Invoke(value);
                }
            }
        }
        
        public void OnPointerClick(PointerEventData eventData) {
            if(this._selectable.IsInteractable()) {
                Main.UI.ColorPicker.Bind(this);
            }
        }

        public void OnSubmit(BaseEventData eventData) {
            if(this._selectable.IsInteractable()) {
                Main.UI.ColorPicker.Bind(this);
            }
        }
    }
}

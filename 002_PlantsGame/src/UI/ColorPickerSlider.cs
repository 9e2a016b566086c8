/*
 * Forwards a UI submit on this slider to the WindowColorPicker on it or a parent, passing itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlantsGame.UI
{
    public class ColorPickerSlider : MonoBehaviour, ISubmitHandler
    {
        public void OnSubmit(BaseEventData eventData)
        {
            GetComponentInParent<WindowColorPicker>().OnSliderSubmit(this);
        }
    }
}

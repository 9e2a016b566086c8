/*
 * Forwards a pointer click on this object to the parent Incubator, which hides the info cards and
 * plays a click sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlantsGame
{
    public class IncubatorCloseButtonTrigger : MonoBehaviour,
        IPointerClickHandler
    {
        private Incubator _incubator;

        private void Awake()
        {
            _incubator = GetComponentInParent<Incubator>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _incubator.HandleCloseButtonClicked();
        }
    }
}

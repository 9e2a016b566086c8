/*
 * Forwards a pointer click on this object to the parent Incubator, which creates a seed only when
 * its charge is full.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlantsGame
{
    public class IncubatorSeedCapsuleTrigger : MonoBehaviour,
        IPointerClickHandler
    {
        private Incubator _incubator;

        private void Awake()
        {
            _incubator = GetComponentInParent<Incubator>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _incubator.HandleSeedCapsuleClicked();
        }
    }
}

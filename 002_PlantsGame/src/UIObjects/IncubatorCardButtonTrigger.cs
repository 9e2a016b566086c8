/*
 * Forwards pointer events from the card button: a click opens the cards UI, while entering and
 * leaving make the glove point at or release this object and tell the parent Incubator to
 * highlight or unhighlight its card.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlantsGame.UIObjects {
	public class IncubatorCardButtonTrigger : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {
		private Incubator _incubator;

		private void Awake() {
			_incubator = GetComponentInParent<Incubator>();
		}
		
		public void OnPointerClick(PointerEventData eventData) {
			Main.UI.Cards.SetVisible(true);
		}
		
		public void OnPointerEnter(PointerEventData eventData) {
			Main.Glove.PointAtObject(gameObject, Glove.Gesture.PointBasic);
			_incubator.OnCardButtonPointerEnter();
		}
		
		public void OnPointerExit(PointerEventData eventData) {
			Main.Glove.UnPointAtObject(gameObject);
			_incubator.OnCardButtonPointerExit();
		}
	}
}

/*
 * Sits on a UI Selectable. It plays hover and click sounds, points the hand Glove at the object
 * while it is hovered, and passes pointer and selection events up the hierarchy to every
 * ISelectionManager through SelectionManagement.BubbleEvent. Pointer-driven and non-pointer input
 * are handled apart, so each sound plays once for either kind of input.
 */
using FMODUnity;
using static PlantsGame.Configs;
using PlantsGame.UIObjects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    public class SelectableHelper : MonoBehaviour, IPoolable, ISelectionSource,
        IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler, ISelectHandler, IPointerClickHandler, ISubmitHandler
    {
        private Selectable _selectable;

        private void Awake()
        {
            _selectable = GetComponent<Selectable>();
        }

        private void OnDisable()
        {
            if (_selectable.transition == Selectable.Transition.Animation
                && TryGetComponent<Animator>(out var animator))
            {
                // Resets the properties the Animator drives, so a re-enabled control does not keep
                // a stale hover or pressed look.
                animator.WriteDefaultValues();
            }

            // If the game is quitting, we might have already destroyed the main hand
            if (Main.Game.IsQuitting == false)
            {
                // Stops the Glove pointing at an object that is now hidden.
                Main.Glove.UnPointAtObject(gameObject);
            }
        }

        public void OnSpawn()
        {

        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_selectable.IsInteractable())
            {
                RuntimeManager.PlayOneShot(Sound.ButtonHoverSound);
                Main.Glove.PointAtObject(gameObject, Glove.Gesture.PointBasic);
            }

            // Bubbles even when the control is not interactable, so scroll managers still take
            // selection back on hover.
            SelectionManagement.BubbleEvent(this, eventData, SelectionManagement.OnPointerEnter);
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            Main.Glove.UnPointAtObject(gameObject);

            SelectionManagement.BubbleEvent(this, eventData, SelectionManagement.OnPointerExit);
        }
        public void OnPointerUp(PointerEventData eventData)
        {
            SelectionManagement.BubbleEvent(this, eventData, SelectionManagement.OnPointerUp);
        }
        public void OnSelect(BaseEventData eventData)
        {
            // The hover sound plays only for keyboard or gamepad selection, because pointer hover
            // already played it in OnPointerEnter.
            if (_selectable.IsInteractable() && eventData is not PointerEventData)
            {
                RuntimeManager.PlayOneShot(Sound.ButtonHoverSound);
            }

            SelectionManagement.BubbleEvent(this, eventData, SelectionManagement.OnSelect);
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left
                && _selectable.IsInteractable() && _selectable is Button)
            {
                RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
            }
        }
        public void OnSubmit(BaseEventData eventData)
        {
            // The submit sound plays only for non-pointer input, which complements the left-click
            // sound in OnPointerClick.
            if (eventData is not PointerEventData && _selectable.IsInteractable() && _selectable is Button)
            {
                RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
            }
        }

        Transform ISelectionSource.transform => transform;
        GameObject ISelectionSource.gameObject => gameObject;
    }
}

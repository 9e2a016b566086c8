/*
 * Base for pointer-driven world items: Unity pointer events feed the shared input handler, which
 * then calls the virtual hooks for select, grab, move, use, put and release. The hovered, selected
 * and held flags each recompute the highlight when set, and subclasses decide what the highlight
 * looks like and which interactions are allowed through the Can* properties.
 */
using PlantsGame.UIObjects;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlantsGame.Input
{
    public abstract class InteractableItem : MonoBehaviour,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerClickHandler
    {
        #region Color

        public abstract void SetHighlighted(bool value);

        #endregion

        #region Pointer UI handling

        public virtual bool CanHover => true;
        private bool _hovered;

        /// <summary>
        /// Every set, even of the same value, calls SetHighlighted again.
        /// </summary>
        public bool Hovered
        {
            get => _hovered;
            set
            {
                _hovered = value;
                SetHighlighted(ShouldHighlight);
            }
        }

        public virtual bool CanSelect => false;
        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                SetHighlighted(ShouldHighlight);
            }
        }

        public virtual bool CanGrab => false;
        private bool _held;

        public bool Held
        {
            get => _held;
            set
            {
                _held = value;
                SetHighlighted(ShouldHighlight);
            }
        }

        public virtual bool CanPut => false;
        public bool Using { get; set; }

        public virtual Glove.Gesture HoldAnimation => Glove.Gesture.HoldBasic;

        public virtual Transform Handle => null;

        /// <summary>
        /// By default a held item is not highlighted even while hovered or selected.
        /// </summary>
        protected virtual bool ShouldHighlight => (Hovered || Selected) && !Held;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Exit always un-hovers, even when hovering was not allowed.
            if (CanHover)
                Main.InputHandler.Hover(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Main.InputHandler.UnHover(this);
        }

        /// <summary>
        /// Only left clicks while the game accepts input, nothing is held, and the click was not
        /// consumed earlier.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            var input = Main.InputHandler;
            if (eventData.button != PointerEventData.InputButton.Left || !input.CanInteractWithGame ||
                input.IsHoldingItem || input.CurrentClickConsumed)
                return;

            // Grab wins over select, and poke is the fallback when neither is allowed.
            if (CanGrab)
                input.Grab(this);
            else if (CanSelect)
                input.Select(this);
            else
                OnPoke();
        }

        /// <summary>
        /// Debug text of the flags in a fixed order; false flags give empty strings, so separating
        /// spaces remain.
        /// </summary>
        public string PrintStatus()
        {
            return (CanHover ? "CanHover" : "") +
                   " " +
                   (CanSelect ? "CanSelect" : "") +
                   " " +
                   (CanGrab ? "CanGrab" : "") +
                   " " +
                   (Hovered ? "Hovered" : "") +
                   " " +
                   (Selected ? "Selected" : "") +
                   " " +
                   (Held ? "Held" : "") +
                   " " +
                   (Using ? "Using" : "");
        }

        public void OnMouseExit()
        {
            Main.InputHandler.UnHover(this);
        }

        public virtual void OnSelect()
        {
        }

        public virtual void OnDeselect()
        {
        }

        public virtual CursorHoldMode OnGrab()
        {
            return CursorHoldMode.None;
        }

        /// <summary>
        /// Called every frame while the item is held.
        /// </summary>
        /// <returns>The new hold mode.</returns>
        public virtual CursorHoldMode OnMove(CursorHoldMode holdMode, Vector2 cursorPosition)
        {
            return holdMode;
        }

        public virtual void OnStartUse()
        {
        }

        public virtual void OnUse(Vector2 mousePosition)
        {
        }

        public virtual void OnStopUse()
        {
        }

        public virtual void OnPut()
        {
        }

        public virtual void OnRelease()
        {
        }

        #endregion

        /// <summary>
        /// Called when the item is poked. Given that CanGrab is false and CanSelect is false.
        /// </summary>
        public virtual void OnPoke()
        {
        }

        /// <summary>
        /// Registers for aim assist only while hoverable and active, otherwise deregisters; it has
        /// to be called again whenever either condition changes.
        /// </summary>
        public void RefreshAimAssistStatus()
        {
            if (CanHover && isActiveAndEnabled)
                Main.InputHandler.RegisterForAimAssist(this);
            else
                Main.InputHandler.DeregisterForAimAssist(this);
        }
    }
}

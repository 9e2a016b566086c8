// Stand-in for Unity's selectable controls (UnityEngine.UI): Selectable with navigation, Button, Slider;
// transitions (colour tint, animation) are value holders only.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;

        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white };
    }

    public struct Navigation
    {
        [System.Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        [SerializeField] private Navigation _navigation = Navigation.defaultNavigation;
        [SerializeField] private Transition _transition = Transition.ColorTint;
        [SerializeField] private ColorBlock _colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic _targetGraphic;
        [SerializeField] private bool _interactable = true;

        public Navigation navigation
        {
            get => _navigation;
            set => _navigation = value;
        }

        public Transition transition
        {
            get => _transition;
            set => _transition = value;
        }

        public ColorBlock colors
        {
            get => _colors;
            set => _colors = value;
        }

        public Graphic targetGraphic
        {
            get => _targetGraphic;
            set => _targetGraphic = value;
        }

        /// <summary>Turning it off while selected drops the selection.</summary>
        public bool interactable
        {
            get => _interactable;
            set
            {
                if (_interactable == value)
                    return;
                _interactable = value;
                var es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject)
                    es.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Unity also returns false while a parent CanvasGroup blocks interaction; this stub reads
        /// only the field.
        /// </summary>
        public virtual bool IsInteractable() => _interactable;

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting)
                return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual Selectable FindSelectableOnLeft() => FindSelectable(MoveDirection.Left);

        public virtual Selectable FindSelectableOnRight() => FindSelectable(MoveDirection.Right);

        public virtual Selectable FindSelectableOnUp() => FindSelectable(MoveDirection.Up);

        public virtual Selectable FindSelectableOnDown() => FindSelectable(MoveDirection.Down);

        private bool IsNavigable() => isActiveAndEnabled && IsInteractable() && _navigation.mode != Navigation.Mode.None;

        /// <summary>
        /// Explicit navigation names the target. Otherwise the enabled selectable that lies most nearly
        /// in that direction (Unity's score: dot / squared distance); where no layout placed the siblings
        /// (all at one position), the previous or next navigable sibling, left/right not in a vertical group.
        /// </summary>
        private Selectable FindSelectable(MoveDirection dir)
        {
            // Unity measures from the point on this control's rect edge facing the move and has no
            // sibling fallback; this stub measures between transform positions.
            var nav = _navigation;
            if (nav.mode == Navigation.Mode.Explicit)
            {
                return dir switch
                {
                    MoveDirection.Left => nav.selectOnLeft,
                    MoveDirection.Right => nav.selectOnRight,
                    MoveDirection.Up => nav.selectOnUp,
                    _ => nav.selectOnDown
                };
            }

            bool horizontal = dir == MoveDirection.Left || dir == MoveDirection.Right;
            if ((nav.mode & (horizontal ? Navigation.Mode.Horizontal : Navigation.Mode.Vertical)) == 0)
                return null;

            var axis = dir switch
            {
                MoveDirection.Left => Vector3.left,
                MoveDirection.Right => Vector3.right,
                MoveDirection.Up => Vector3.up,
                _ => Vector3.down
            };
            var from = transform.position;
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            bool placed = false;
            foreach (var other in FindObjectsOfType<Selectable>())
            {
                if (other == this || !other.IsNavigable())
                    continue;
                var v = other.transform.position - from;
                placed |= other.transform.parent == transform.parent && v.sqrMagnitude > 0f;
                float dot = Vector3.Dot(axis, v);
                if (dot <= 0f)
                    continue;
                float score = dot / v.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = other;
                }
            }

            var parent = transform.parent;
            if (best != null || placed || parent == null || (horizontal && parent.GetComponent<VerticalLayoutGroup>() != null))
                return best;

            var siblings = new List<Selectable>();
            for (int i = 0; i < parent.childCount; i++)
            {
                var s = parent.GetChild(i).GetComponent<Selectable>();
                if (s != null && (s == this || s.IsNavigable()))
                    siblings.Add(s);
            }

            // With navigable siblings A, B and C at one position and this being B, Up or Left
            // gives A and Down or Right gives C; from C, Down gives null.
            int k = siblings.IndexOf(this) + (dir == MoveDirection.Left || dir == MoveDirection.Up ? -1 : 1);
            return k >= 0 && k < siblings.Count ? siblings[k] : null;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            var next = eventData.moveDir switch
            {
                MoveDirection.Left => FindSelectableOnLeft(),
                MoveDirection.Right => FindSelectableOnRight(),
                MoveDirection.Up => FindSelectableOnUp(),
                MoveDirection.Down => FindSelectableOnDown(),
                _ => null
            };
            if (next != null && next.IsActive())
                eventData.selectedObject = next.gameObject;
        }

        /// <summary>A left press selects the control, with the pointer data as the select data.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            var es = EventSystem.current;
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable()
                && _navigation.mode != Navigation.Mode.None && es != null)
                es.SetSelectedGameObject(gameObject, eventData);
        }

        /// <summary>
        /// Unity's pointer, select and deselect handlers track press, hover and selection and apply
        /// the transition, tinting targetGraphic for ColorTint; these empty handlers keep no state,
        /// so colors and transition change nothing on screen.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => _onClick ??= new ButtonClickedEvent();
            set => _onClick = value;
        }

        private void Press()
        {
            if (IsActive() && IsInteractable())
                onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    /// <summary>A left-to-right slider.</summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private bool _wholeNumbers;
        [SerializeField] private float _value;
        private SliderEvent _onValueChanged = new SliderEvent();

        /// <summary>A new limit re-clamps the value (and notifies if that changes it).</summary>
        public float minValue
        {
            get => _minValue;
            set
            {
                _minValue = value;
                Set(_value);
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                Set(_value);
            }
        }

        public virtual float value
        {
            get => _wholeNumbers ? System.MathF.Round(_value) : _value;
            set => Set(value);
        }

        public SliderEvent onValueChanged
        {
            get => _onValueChanged ??= new SliderEvent();
            set => _onValueChanged = value;
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float v = Mathf.Clamp(input, _minValue, _maxValue);
            if (_wholeNumbers)
                v = System.MathF.Round(v);
            if (_value == v)
                return;
            // Unity also moves the slider's fill and handle here; this stub only stores the value.
            _value = v;
            if (sendCallback)
                onValueChanged.Invoke(v);
        }

        private float StepSize => _wholeNumbers ? 1f : (_maxValue - _minValue) * 0.1f;

        /// <summary>Automatic navigation never leaves a horizontal slider sideways: left/right step the value.</summary>
        public override Selectable FindSelectableOnLeft() =>
            navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft();

        public override Selectable FindSelectableOnRight() =>
            navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight();

        public override void OnMove(AxisEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                if (eventData.moveDir == MoveDirection.Left && FindSelectableOnLeft() == null)
                {
                    Set(value - StepSize);
                    return;
                }

                if (eventData.moveDir == MoveDirection.Right && FindSelectableOnRight() == null)
                {
                    Set(value + StepSize);
                    return;
                }
            }

            base.OnMove(eventData);
        }
    }
}

// Stand-in for Unity's EventSystem and UIBehaviour (UnityEngine.EventSystems): selection, and the pointer,
// submit, move and scroll events that the host feeds in (there is no input module reading devices).
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        [SerializeField] private GameObject _firstSelected;
        [SerializeField] private bool _sendNavigationEvents = true;

        private GameObject _currentSelected;
        private bool _selecting;

        /// <summary>The one mouse pointer: what it hovers and presses, kept between host calls.</summary>
        private static PointerEventData _pointer;

        static EventSystem()
        {
            Engine.Resetting += () =>
            {
                current = null;
                _pointer = null;
            };
        }

        /// <summary>The event system enabled last.</summary>
        public static EventSystem current { get; set; }

        public GameObject firstSelectedGameObject
        {
            get => _firstSelected;
            set => _firstSelected = value;
        }

        public bool sendNavigationEvents
        {
            get => _sendNavigationEvents;
            set => _sendNavigationEvents = value;
        }

        public GameObject currentSelectedGameObject => _currentSelected;

        public bool alreadySelecting => _selecting;

        protected override void OnEnable()
        {
            current = this;
        }

        protected override void OnDisable()
        {
            if (current == this)
                current = null;
        }

        /// <summary>What the input module does when it starts: select the first selected object.</summary>
        protected override void Start()
        {
            if (_currentSelected == null && _firstSelected != null)
                SetSelectedGameObject(_firstSelected);
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Sends OnDeselect to the old selection, then OnSelect to the new one, with the given data.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }

            if (selected == _currentSelected)
                return;
            _selecting = true;
            Execute<IDeselectHandler>(_currentSelected, pointer, (h, d) => h.OnDeselect(d));
            _currentSelected = selected;
            Execute<ISelectHandler>(_currentSelected, pointer, (h, d) => h.OnSelect(d));
            _selecting = false;
        }

        /// <summary>True while the pointer hovers a UI object (one with a RectTransform).</summary>
        public bool IsPointerOverGameObject() =>
            _pointer != null && _pointer.pointerEnter != null && _pointer.pointerEnter.transform is RectTransform;

        // Host entry points: they stand in for the input module and do nothing while no EventSystem is enabled.

        /// <summary>Moves the pointer onto the target (null: onto nothing): exit to the old hovered chain, enter to the new.</summary>
        public static void HostHover(GameObject target)
        {
            if (current != null)
                PointTo(target != null ? ScreenPositionOf(target) : Pointer.position, target);
        }

        /// <summary>A left click on the target: hover, down, up, click, as the pointer would deliver them.</summary>
        public static void HostClick(GameObject target)
        {
            if (current == null || target == null)
                return;
            PointTo(ScreenPositionOf(target), target);
            Press(target);
            Release(target);
        }

        /// <summary>Selects the target (null: keeps the current selection) and sends it a submit.</summary>
        public static void HostSubmit(GameObject target)
        {
            var es = current;
            if (es == null || !es.sendNavigationEvents)
                return;
            if (target != null && target != es.currentSelectedGameObject)
                es.SetSelectedGameObject(target);
            Execute<ISubmitHandler>(es.currentSelectedGameObject, new BaseEventData(es), (h, d) => h.OnSubmit(d));
        }

        /// <summary>Selects the target (null: keeps the current selection) and sends it a move (navigation).</summary>
        public static void HostMove(GameObject target, MoveDirection dir)
        {
            var es = current;
            if (es == null || !es.sendNavigationEvents)
                return;
            if (target != null && target != es.currentSelectedGameObject)
                es.SetSelectedGameObject(target);
            var data = new AxisEventData(es) { moveDir = dir, moveVector = DirectionVector(dir) };
            Execute<IMoveHandler>(es.currentSelectedGameObject, data, (h, d) => h.OnMove((AxisEventData)d));
        }

        /// <summary>Hovers the target and sends a scroll to the first scroll handler on it or its parents.</summary>
        public static void HostScroll(GameObject target, Vector2 delta)
        {
            if (current == null || target == null)
                return;
            PointTo(ScreenPositionOf(target), target);
            Pointer.scrollDelta = delta;
            ExecuteHierarchy<IScrollHandler>(target, Pointer, (h, d) => h.OnScroll((PointerEventData)d));
            Pointer.scrollDelta = Vector2.zero;
        }

        /// <summary>Moves the pointer to a screen position and hovers what is under it.</summary>
        public static void HostPointerMove(Vector2 screenPos)
        {
            if (current != null)
                PointTo(screenPos, Pick(screenPos));
        }

        public static void HostPointerDown(Vector2 screenPos)
        {
            HostPointerMove(screenPos);
            if (current != null)
                Press(Pointer.pointerCurrentRaycast.gameObject);
        }

        public static void HostPointerUp(Vector2 screenPos)
        {
            HostPointerMove(screenPos);
            if (current != null)
                Release(Pointer.pointerCurrentRaycast.gameObject);
        }

        private static PointerEventData Pointer => _pointer ??= new PointerEventData(current) { button = PointerEventData.InputButton.Left };

        private static Vector2 DirectionVector(MoveDirection dir) => dir switch
        {
            MoveDirection.Left => new Vector2(-1, 0),
            MoveDirection.Right => new Vector2(1, 0),
            MoveDirection.Up => new Vector2(0, 1),
            MoveDirection.Down => new Vector2(0, -1),
            _ => Vector2.zero
        };

        /// <summary>UI objects sit at their pixel position; other objects are projected by the main camera.</summary>
        private static Vector2 ScreenPositionOf(GameObject go)
        {
            if (go.transform is RectTransform)
                return go.transform.position;
            var cam = Camera.main;
            return cam != null ? (Vector2)cam.WorldToScreenPoint(go.transform.position) : Vector2.zero;
        }

        /// <summary>
        /// The raycast-target Graphic whose rect holds the point, the deepest in the hierarchy (drawn on
        /// top), else the collider hit by the main camera's ray.
        /// </summary>
        private static GameObject Pick(Vector2 pos)
        {
            GameObject best = null;
            int bestDepth = -1;
            foreach (var g in FindObjectsOfType<Graphic>())
            {
                if (!g.raycastTarget || !g.isActiveAndEnabled || !(g.transform is RectTransform rt))
                    continue;
                var r = rt.rect;
                var p = rt.position;
                var s = rt.lossyScale;
                float x = (pos.x - p.x) / s.x, y = (pos.y - p.y) / s.y;
                if (x < r.xMin || x > r.xMax || y < r.yMin || y > r.yMax)
                    continue;
                int depth = 0;
                for (var t = rt.parent; t != null; t = t.parent)
                    depth++;
                if (depth >= bestDepth)
                {
                    best = g.gameObject;
                    bestDepth = depth;
                }
            }

            if (best != null)
                return best;
            var cam = Camera.main;
            if (cam != null && Physics.Raycast(cam.ScreenPointToRay(pos), out var hit, float.PositiveInfinity, -5))
                return hit.collider.gameObject;
            return null;
        }

        private static void PointTo(Vector2 pos, GameObject target)
        {
            var p = Pointer;
            p.delta = pos - p.position;
            p.position = pos;
            p.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = pos };
            HandleEnterExit(p, target);
        }

        /// <summary>Exit to each object of the old hovered chain and enter to each of the new, up to their common parent.</summary>
        private static void HandleEnterExit(PointerEventData p, GameObject newEnter)
        {
            if (newEnter == null || p.pointerEnter == null)
            {
                foreach (var h in p.hovered.ToArray())
                    Execute<IPointerExitHandler>(h, p, (x, d) => x.OnPointerExit((PointerEventData)d));
                p.hovered.Clear();
                if (newEnter == null)
                {
                    p.pointerEnter = null;
                    return;
                }
            }

            if (p.pointerEnter == newEnter)
                return;

            Transform root = null;
            for (var a = p.pointerEnter != null ? p.pointerEnter.transform : null; a != null && root == null; a = a.parent)
            {
                for (var b = newEnter.transform; b != null; b = b.parent)
                {
                    if (a == b)
                    {
                        root = a;
                        break;
                    }
                }
            }

            if (p.pointerEnter != null)
            {
                for (var t = p.pointerEnter.transform; t != null && t != root; t = t.parent)
                {
                    Execute<IPointerExitHandler>(t.gameObject, p, (x, d) => x.OnPointerExit((PointerEventData)d));
                    p.hovered.Remove(t.gameObject);
                }
            }

            p.pointerEnter = newEnter;
            for (var t = newEnter.transform; t != null && t != root; t = t.parent)
            {
                Execute<IPointerEnterHandler>(t.gameObject, p, (x, d) => x.OnPointerEnter((PointerEventData)d));
                p.hovered.Add(t.gameObject);
            }
        }

        /// <summary>
        /// Pointer down: a press outside the current selection deselects it (Selectables select themselves
        /// in OnPointerDown); the pressed object is the down handler, else the click handler.
        /// </summary>
        private static void Press(GameObject target)
        {
            var p = Pointer;
            p.button = PointerEventData.InputButton.Left;
            p.pressPosition = p.position;
            p.eligibleForClick = true;
            p.clickCount = 1;
            if (GetHandler<ISelectHandler>(target) != current.currentSelectedGameObject)
                current.SetSelectedGameObject(null, p);
            var pressed = ExecuteHierarchy<IPointerDownHandler>(target, p, (h, d) => h.OnPointerDown((PointerEventData)d));
            p.pointerPress = pressed != null ? pressed : GetHandler<IPointerClickHandler>(target);
            p.rawPointerPress = target;
        }

        /// <summary>Pointer up to the pressed object, then a click if it is also the click handler under the pointer.</summary>
        private static void Release(GameObject target)
        {
            var p = Pointer;
            var pressed = p.pointerPress;
            Execute<IPointerUpHandler>(pressed, p, (h, d) => h.OnPointerUp((PointerEventData)d));
            if (pressed != null && pressed == GetHandler<IPointerClickHandler>(target) && p.eligibleForClick)
                Execute<IPointerClickHandler>(pressed, p, (h, d) => h.OnPointerClick((PointerEventData)d));
            p.eligibleForClick = false;
            p.pointerPress = null;
            p.rawPointerPress = null;
        }

        private static bool Receives<T>(Component c) => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled);

        /// <summary>Calls every active handler of type T on the target; an exception is logged and the rest still run.</summary>
        private static void Execute<T>(GameObject target, BaseEventData data, System.Action<T, BaseEventData> call)
            where T : IEventSystemHandler
        {
            if (target == null)
                return;
            foreach (var c in target.transform.GetComponents<Component>())
            {
                try
                {
                    if (Receives<T>(c))
                        call((T)(object)c, data);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>The target or its nearest parent with an active handler of type T.</summary>
        private static GameObject GetHandler<T>(GameObject target) where T : IEventSystemHandler
        {
            for (var t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                foreach (var c in t.GetComponents<Component>())
                {
                    if (Receives<T>(c))
                        return t.gameObject;
                }
            }

            return null;
        }

        private static GameObject ExecuteHierarchy<T>(GameObject target, BaseEventData data, System.Action<T, BaseEventData> call)
            where T : IEventSystemHandler
        {
            var handler = GetHandler<T>(target);
            Execute(handler, data, call);
            return handler;
        }
    }
}

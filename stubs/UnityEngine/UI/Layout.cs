// Stand-in for Unity's ScrollRect and layout components (UnityEngine.UI): positions are stored values, no
// layout pass runs; the scroll position is reported to listeners once per frame when it changed.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform _content;
        [SerializeField] private RectTransform _viewport;
        [SerializeField] private float _scrollSensitivity = 1f;
        private ScrollRectEvent _onValueChanged = new ScrollRectEvent();

        /// <summary>(0, 1) is the top-left: content starts at the top.</summary>
        private Vector2 _normalizedPosition = new Vector2(0f, 1f);
        private Vector2 _reported;
        private bool _hasReported;

        public RectTransform content
        {
            get => _content;
            set => _content = value;
        }

        public RectTransform viewport
        {
            get => _viewport;
            set => _viewport = value;
        }

        public float scrollSensitivity
        {
            get => _scrollSensitivity;
            set => _scrollSensitivity = value;
        }

        public float verticalNormalizedPosition
        {
            get => _normalizedPosition.y;
            set => _normalizedPosition.y = value;
        }

        public ScrollRectEvent onValueChanged
        {
            get => _onValueChanged ??= new ScrollRectEvent();
            set => _onValueChanged = value;
        }

        /// <summary>A wheel step moves the content by scrollDelta.y * scrollSensitivity units, clamped to its ends.</summary>
        public virtual void OnScroll(PointerEventData data)
        {
            // Unlike Unity, which moves the content's anchored position by the wheel delta, this
            // stub only shifts the stored position by delta over the spare height and clamps it:
            // 30 with content 600 high in a 300-high viewport adds 0.1.
            float range = (_content != null ? _content.rect.height : 0f) - (_viewport != null ? _viewport.rect.height : 0f);
            if (range > 0f)
                verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition + data.scrollDelta.y * _scrollSensitivity / range);
        }

        protected override void OnEnable()
        {
            _hasReported = false;
        }

        protected virtual void LateUpdate()
        {
            if (_hasReported && _reported.x == _normalizedPosition.x && _reported.y == _normalizedPosition.y)
                return;
            _hasReported = true;
            _reported = _normalizedPosition;
            onValueChanged.Invoke(_normalizedPosition);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset _padding = new RectOffset();

        public RectOffset padding
        {
            get => _padding;
            set => _padding = value;
        }

        public virtual float preferredHeight => _padding.top + _padding.bottom;
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float _spacing;

        public float spacing
        {
            get => _spacing;
            set => _spacing = value;
        }

        /// <summary>Padding plus the active children's heights (a LayoutElement's preferred height where set) and spacing.</summary>
        public override float preferredHeight
        {
            get
            {
                // Unity fills this in its layout pass; this stub sums on each read, using a
                // child's current rect height where no enabled LayoutElement sets one.
                float height = base.preferredHeight;
                int count = 0;
                foreach (Transform child in transform)
                {
                    if (!child.gameObject.activeSelf || !(child is RectTransform rt))
                        continue;
                    var element = child.GetComponent<LayoutElement>();
                    height += element != null && element.enabled && element.preferredHeight >= 0f ? element.preferredHeight : rt.rect.height;
                    count++;
                }

                return height + _spacing * System.Math.Max(0, count - 1);
            }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float _preferredHeight = -1f;

        public virtual float preferredHeight
        {
            get => _preferredHeight;
            set => _preferredHeight = value;
        }
    }
}

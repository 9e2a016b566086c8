/*
 * Runs a level's tutorial steps one at a time and draws their hints over a canvas. StartSteps
 * collects the level's ITutorialStep components. Update starts the first remaining step as a MEC
 * coroutine, then removes it and fades out once that coroutine stops running. Steps change the
 * shared hint state through ShowHintAtTarget, ShowHint and HideHint. LateUpdate turns that state
 * each frame into a pulsing circle around the target and a placed hint label. Opacity runs through
 * a VisibilityTweener that fades the canvas group and the circle together, and a debouncer can
 * hide it for a while.
 */
using System;
using System.Collections.Generic;
using Shapes;
using MEC;
using PlantsGame.Levels;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using Ixbelor.Utils;
using System.Linq;

namespace PlantsGame.Tutorial
{
    public class Tutorial : MonoBehaviour
    {
        [SerializeField, FormerlySerializedAs("CircleTarget")]
        private Disc _circle;

        [SerializeField]
        private ControlHint _hint;

        [SerializeField]
        private float _lineThickness;

        /// <summary>
        /// Caches the components used to find a hint target on screen, along with its last computed
        /// screen position and size. These cached values are kept when the target vanishes, so the
        /// circle stays where the target was last seen.
        /// </summary>
        private class TransformInfo
        {
            public Transform Transform { get; private set; }
            public Collider Collider { get; private set; }
            public Renderer Renderer { get; private set; }
            public Camera Camera { get; private set; }
            public Vector2 ScreenPosition { get; set; }
            public float ScreenSize { get; set; }
            
            /// <summary>
            /// Unity's overloaded equality makes a destroyed Transform compare equal to null, so
            /// this also catches targets destroyed while a step is running.
            /// </summary>
            public bool Exists => Transform != null && Transform.gameObject.activeInHierarchy;

            /// <summary>
            /// Resets the cached screen data and prefers a collider over a renderer as the source
            /// of bounds. If neither exists, both stay null and UpdateTransformInfo falls back to
            /// the transform's position with a world size of 1.
            /// </summary>
            public void Set(Transform transform)
            {
                Collider = null;
                Renderer = null;
                ScreenPosition = default;
                ScreenSize = default;

                Transform = transform;
                if (transform.TryGetComponent(out Collider collider))
                {
                    Collider = collider;
                }
                else
                {
                    Renderer = Transform.GetComponent<Renderer>();
                }

                // A camera found among the target's parents is used instead of the main camera
                // when projecting the target to the screen.
                Camera = transform.GetComponentInParent<Camera>();
            }
        }
        
        private readonly TransformInfo _source = new TransformInfo();
        private readonly TransformInfo _target = new TransformInfo();
        
        private bool _hintActive;
        private Camera _mainCamera;
        private CanvasGroup _canvasGroup;
        private RectTransform _canvas;

        private Level _level;

        private Vector2 _canvasSize;
        private List<ITutorialStep> _steps;
        private ITutorialStep _currentStep;
        private CoroutineHandle _currentStepHandle;

        /// <summary>
        /// The setter also writes the circle's colour alpha, so the disc fades together with the
        /// canvas group.
        /// </summary>
        private float Alpha
        {
            get => _canvasGroup.alpha;
            set
            {
                _canvasGroup.alpha = value;
                var c = _circle.Color;
                c.a = value;
                _circle.Color = c;
            }
        }

        private VisibilityTweener _visibility;
        private Debouncer _unhideDelayed;
        private TutorialIconLocation _iconLocation;

        private void Awake()
        {
            _canvas = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
            _canvasGroup = _circle.GetComponentInParent<CanvasGroup>();
            _mainCamera = Camera.main;

            // The callback clears TemporarilyHidden. Update arms it with DoAfter(2f) on every
            // frame that the hide condition holds.
            _unhideDelayed = new Debouncer(() => _visibility.TemporarilyHidden = false);
            _visibility = new VisibilityTweener(this, () => Alpha, a => Alpha = a)
            {
                DurationIn = 0.5f,
                DurationOut = 0.5f
            };
            _visibility.SetVisible(false, true);
            // The circle stays off until ShowHintAtTarget turns it on.
            _circle.gameObject.SetActive(false);
        }

        /// <summary>
        /// Does nothing while the game is quitting or Main.Game is missing. Otherwise it kills the
        /// running step and empties the queue, so a re-enabled tutorial stays idle until StartSteps
        /// supplies new steps.
        /// </summary>
        private void OnDisable()
        {
            if (Main.Game && !Main.Game.IsQuitting)
            {
                ClearHints();
            }
        }

        /// <summary>
        /// The handle stops running when a step's coroutine finishes or is killed. The finished
        /// step is removed before the next one is picked, so the same step is never restarted.
        /// </summary>
        private void Update()
        {
            if (!Timing.IsRunning(_currentStepHandle))
            {
                if (_currentStep != null)
                {
                    _steps.Remove(_currentStep);
                    _currentStep = null;
                    _visibility.SetVisible(false, false);
                }

                // The property pattern is also false when _steps is null, which is the case before
                // StartSteps has found any steps.
                if (_steps is { Count: > 0 })
                {
                    _currentStep = _steps[0];
                    _currentStepHandle = Timing.RunCoroutine(_currentStep.Do(this, Main.Game, _level));
                }
            }
            else
            {
                // While the card UI is open, or while an item is held and the current step asks
                // for it, the hint is hidden. Re-arming the debouncer every frame keeps the hint
                // hidden for as long as this condition holds.
                if (Main.UI.Cards.Visible || (_currentStep.HideWhileHoldingItem && Main.InputHandler.IsHoldingItem))
                {
                    _visibility.TemporarilyHidden = true;
                    _unhideDelayed.DoAfter(2f);
                }
            }
        }

        private void LateUpdate()
        {
            if (Timing.IsRunning(_currentStepHandle) && _hintActive)
            {
                // The canvas size is read again each frame, and both the circle and the hint
                // placement depend on it.
                _canvasSize = _canvas.rect.size;
                if (_circle.gameObject.activeSelf)
                {
                    CircleObject(_circle, _target);
                }

                if (_hint.gameObject.activeSelf)
                {
                    PositionHint();
                }
            }
        }

        /// <summary>
        /// Steps run in the order GetComponents returns them from the level object. A level with no
        /// steps leaves the tutorial's active state and its earlier queue unchanged. Activating the
        /// game object lets Update begin running steps.
        /// </summary>
        public void StartSteps(Game game, Level level)
        {
            var steps = level.GetComponents<ITutorialStep>().ToList();
            if (steps.Count > 0)
            {
                gameObject.SetActive(true);
                _level = level;
                _steps = steps;
            }
        }

        /// <summary>
        /// Deactivating the object triggers OnDisable, which kills the running step and clears the
        /// queue.
        /// </summary>
        public void EndLevel()
        {
            gameObject.SetActive(false);
        }

        public void ShowHintAtTarget(Transform target, IconSelector icon, LocalizedString hintText)
        {
            _hintActive = true;
            _visibility.SetVisible(true);
            _circle.gameObject.SetActive(true);
            _iconLocation = TutorialIconLocation.AtTarget;
            _hint.HintIcon = icon;
            _hint.HintText = hintText;
            // Only the target is recorded here. Its screen position is computed in the next
            // LateUpdate.
            _target.Set(target);
        }

        /// <summary>
        /// Shows a hint anchored to the screen with no circle. It leaves _target unchanged, so
        /// PositionHint uses only _iconLocation.
        /// </summary>
        public void ShowHint(TutorialIconLocation location, IconSelector icon, LocalizedString text)
        {
            _hintActive = true;
            _visibility.SetVisible(true);
            _circle.gameObject.SetActive(false);

            _hint.HintIcon = icon;
            _hint.HintText = text;

            _iconLocation = location;
        }
        
        /// <summary>
        /// Only fades out. The circle's active state and _iconLocation are kept, and LateUpdate
        /// stops repositioning while _hintActive is false.
        /// </summary>
        public void HideHint()
        {
            _hintActive = false;
            _visibility.SetVisible(false);
        }

        private void ClearHints()
        {
            Timing.KillCoroutines(_currentStepHandle);
            _currentStep = null;
            _visibility.SetVisible(false);
            _steps?.Clear();
        }

        /// <summary>
        /// Refreshes the cached data only while the target exists; otherwise the last known
        /// position and size are drawn. The radius pulses by ±8% at 3 rad/s, so a ScreenSize of 200
        /// gives a radius between 92 and 108.
        /// </summary>
        private void CircleObject(Disc circle, TransformInfo transformInfo)
        {
            if (transformInfo.Exists)
            {
                UpdateTransformInfo(transformInfo);
            }

            circle.transform.localPosition = transformInfo.ScreenPosition;
            var wave = 1f + .08f * Mathf.Sin(Time.time * 3f);
            SetCircleSizeAndThickness(circle, transformInfo.ScreenSize * wave, _lineThickness);
        }

        private void PositionHint()
        {
            var hintRect = (RectTransform) _hint.transform;
            switch (_iconLocation)
            {
                case TutorialIconLocation.ScreenCenter:
                    hintRect.anchoredPosition = _canvasSize * 0.5f;
                    break;
                case TutorialIconLocation.ScreenLeft:
                    _hint.HintLayout = ControlHintLayout.IconLeftOfText;
                    _hint.Label.alignment = TextAlignmentOptions.Left;
                    hintRect.anchoredPosition = MathUtils.Multiply(_canvasSize, .1f, .5f);
                    break;
                case TutorialIconLocation.AtSource:
                case TutorialIconLocation.AtTarget:
                    var anchor = _iconLocation == TutorialIconLocation.AtSource ? _source : _target;
                    var offset = anchor.ScreenPosition;
                    // The hint is placed at 0.6 of the target's screen size from its centre, just
                    // outside the circle, whose radius is 0.5 of that size (up to 0.54 at the peak
                    // of the pulse).
                    var hintDist = anchor.ScreenSize * .6f;

                    var v = offset.y / _canvasSize.y;
                    // The angle runs from +40° at the bottom of the canvas to -40° at the top,
                    // tilting the hint toward the vertical middle. A target at a quarter of the
                    // height gives v = 0.25 and an angle of 20°. Targets off the canvas
                    // extrapolate past ±40°.
                    var angle = Mathf.Deg2Rad * Mathf.LerpUnclamped(40f, -40f, v);
                    // For targets in the right fifth of the canvas, the angle is reflected across
                    // the vertical axis and the pivot moves to the right edge, so the label
                    // extends leftward away from the target.
                    if (offset.x > 0.8f * _canvasSize.x)
                    {
                        _hint.HintLayout = ControlHintLayout.IconRightOfText;
                        _hint.Label.alignment = TextAlignmentOptions.Right;
                        ((RectTransform) _hint.transform).pivot = new Vector2(1f, 0.5f);
                        angle = Mathf.PI - angle;
                    }
                    else
                    {
                        _hint.HintLayout = ControlHintLayout.IconLeftOfText;
                        _hint.Label.alignment = TextAlignmentOptions.Left;
                        ((RectTransform) _hint.transform).pivot = new Vector2(0f, 0.5f);
                    }

                    offset += MathUtils.FromPolar(angle, hintDist);
                    hintRect.anchoredPosition = offset;
                    break;
                default:
                    // Thrown for any TutorialIconLocation value not handled above.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static void SetCircleSizeAndThickness(Disc circle, float size, float lineThickness)
        {
            circle.Radius = size * .5f;
            circle.Thickness = lineThickness;
        }

        private void UpdateTransformInfo(TransformInfo info)
        {
            // For UI targets, the canvas-local point is shifted by half the canvas size to move
            // the origin from the centre to the corner, matching the viewport-based branch below.
            // The size is the diagonal of sizeDelta.
            if (info.Transform is RectTransform rect)
            {
                info.ScreenPosition = (Vector2)_canvas.InverseTransformPoint(rect.position) + 0.5f * _canvasSize;
                info.ScreenSize = rect.sizeDelta.magnitude;
            }
            else
            {
                Vector3 worldPosition;
                float worldSize;

                if (info.Collider)
                {
                    var bounds = info.Collider.bounds;
                    worldPosition = bounds.center;
                    worldSize = bounds.size.magnitude;
                }
                else if (info.Renderer)
                {
                    var bounds = info.Renderer.bounds;
                    worldPosition = bounds.center;
                    worldSize = bounds.size.magnitude;
                }
                else
                {
                    worldPosition = info.Transform.position;
                    worldSize = 1;
                }

                // Falls back to the main camera captured in Awake when no parent camera was found.
                var camera = info.Camera ?? _mainCamera;

                var v = camera.WorldToViewportPoint(worldPosition);
                info.ScreenPosition = new Vector2(v.x * _canvasSize.x, v.y * _canvasSize.y);
                
                var dist = Vector3.Distance(worldPosition, camera.transform.position);
                // This is the height of the view frustum at the target's distance, so factor is
                // the fraction of screen height covered by the bounds' diagonal. At distance 10
                // with FOV 60, height ≈ 11.55; a size of 2 gives a factor of about 0.173, or about
                // 187 on a 1080-high canvas.
                var height = 2 * dist * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                var factor = worldSize / height;
                info.ScreenSize = _canvasSize.y * factor;
            }
        }
    }
}

/*
 * Shows level progress as a ring arc with a percentage label, and at the end of a level turns into
 * a clickable button that tells the game to move on. SetProgress tweens the shown value upward
 * only, unless AllowProgressDecrease has opened a ten-second window. ShowFXAndButton plays a
 * DOTween sequence that fills or drains the ring, flashes colors, pulses and swaps the label to
 * localized text, and it enables one click, handled by HandleClicked, which calls
 * Main.Game.OnProgressIndicatorClicked. Progress tweens and sequences target this object, so
 * DOTween.Kill(this) stops an earlier animation before a new one starts. Reset restores the color,
 * zero progress and the unclickable state.
 */
using System;
using DG.Tweening;
using FMODUnity;
using PlantsGame.UI;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

namespace PlantsGame.UIObjects
{
    public sealed class ProgressMeter : MonoBehaviour, IVisibilityToggle, IPointerClickHandler, IPointerEnterHandler,
        IPointerExitHandler
    {
        public enum ButtonType
        {
            Continue,
            NextScene,
            Restart
        }

        [SerializeField] private Disc _ring;
        [SerializeField] private Disc _decoRing;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private PulseRenderer _pulse;
        [SerializeField] private Color _ringFailedColor;
        [SerializeField] private GameObject _advanceToNextControlHint;
        
        private FloatingOnScreen _floater;
        /// <summary>
        /// Clamps to 0..1. A value strictly between 0 and 1 draws the arc within 0.075..0.95 of a
        /// full turn, while the label uses the unmapped value: 0.5 draws lerp(0.075, 0.95, 0.5) =
        /// 0.5125 of 2π and reads 50%.
        /// </summary>
        private float DisplayedProgress
        {
            get => _displayedProgress;
            set
            {
                if (_displayedProgress != value)
                {
                    value = Mathf.Clamp01(value);
                    var displayedProgress = value;
                    if (value > 0 && value < 1)
                    {
                        displayedProgress = Mathf.Lerp(0.075f, 0.95f, displayedProgress);
                    }
                    _ring.AngRadiansEnd =  2 * Mathf.PI * displayedProgress;
                    // Rounded down, so 0.999 reads 99% and only exactly 1 reads 100%.
                    _label.text = $"{Mathf.Floor(value * 100):0.}%";
                    _displayedProgress = value;
                }
            }
        }
        // Not zero at first, so the write of zero in Awake runs the setter.
        private float _displayedProgress = -1;
        /// <summary>
        /// Time.time until which SetProgress also accepts lower values.
        /// </summary>
        private float _allowProgressDecreaseUntil;
        private Color _originalRingColor;
        private Color _originalDecoRingColor;
        /// <summary>
        /// Set by ShowFXAndButton and cleared by the first accepted click or Reset, so each shown
        /// button fires once.
        /// </summary>
        private bool _canClick;
        

        public bool Visible => _floater.Visible;
        public bool TemporarilyHidden
        {
            get => _floater.TemporarilyHidden;
            set => _floater.TemporarilyHidden = value;
        }

        private void Awake()
        {
            _floater = GetComponent<FloatingOnScreen>();
            DisplayedProgress = 0;
            // Captured once, so Reset and the hover exit can restore these colors.
            _originalRingColor = _ring.Color;
            _originalDecoRingColor = _decoRing.Color;
        }

        public void SetVisible(bool visible, bool instant = false)
        {
            _floater.SetVisible(visible, instant);
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            HandleClicked();
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            RuntimeManager.PlayOneShot(Configs.Sound.ProgressMeterHovered);
            Main.Glove.PointAtObject(gameObject, Glove.Gesture.PointBasic);
            _decoRing.Color = Color.white;
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            Main.Glove.UnPointAtObject(gameObject);
            _decoRing.Color = _originalDecoRingColor;
        }

        /// <summary>
        /// Compares against the displayed value, which may be mid-tween. For example, while 0.4 is
        /// shown, a call with 0.3 is ignored unless it comes within ten seconds of
        /// AllowProgressDecrease.
        /// </summary>
        public void SetProgress(float progress)
        {
            // do not decrease progress, for now
            if (progress > DisplayedProgress || Time.time < _allowProgressDecreaseUntil)
            {
                if (Application.isPlaying) // without this tweening will be weird in editor
                {
                    // Stops the running progress tween or sequence, so two tweens never fight over
                    // DisplayedProgress.
                    DOTween.Kill(this);
                    TweenDisplayedProgressTo(progress, 0.6f);
                }
                else
                {
                    DisplayedProgress = progress;
                }
            }
        }
        
        /// <summary>
        /// Visibility and clickability are switched on at once; the animation then runs on its own.
        /// </summary>
        public void ShowFXAndButton(ButtonType buttonType)
        {
            SetVisible(true, false);
            _canClick = true;
            _advanceToNextControlHint.SetActive(true);
            
            switch (buttonType)
            {
                case ButtonType.Continue:
                case ButtonType.NextScene:
                {
                    RuntimeManager.PlayOneShotAttached(Configs.Sound.ProgressMeterFull, gameObject);
                    DOTween.Kill(this);
                    // Timeline: a 0.6 s fill to full with a white ring flash inserted at 0.3 s,
                    // then a color tween, a pulse, and a label fade-out, text swap and fade-in.
                    var seq = DOTween.Sequence().SetTarget(this);
                    seq.Append(TweenDisplayedProgressTo(1, 0.6f));
                    seq.Insert(0.3f,
                        DOTween.To(() => _ring.Color, c => _ring.Color = c, Color.white,
                            0.2f));
                    seq.Append(DOTween.To(() => _ring.Color, c => _ring.Color = c, _originalRingColor,
                        0.2f).From());
                    seq.AppendCallback(() => _pulse.Pulse(0.4f));
                    seq.Append(_label.DOFade(0, 0.2f));
                    seq.AppendCallback(() =>
                    {
                        // Continue shows the continue string; NextScene shows the next-scene
                        // string.
                        SetText(buttonType == ButtonType.Continue
                            ? Configs.Strings.ProgressMeterContinue
                            : Configs.Strings.ProgressMeterNextScene);
                        RuntimeManager.PlayOneShotAttached(Configs.Sound.ProgressMeterShowCompleted, this.gameObject);
                    });
                    seq.Append(_label.DOFade(1, 0.2f));
                    break;
                }
                case ButtonType.Restart:
                    RuntimeManager.PlayOneShotAttached(Configs.Sound.ProgressMeterFailTriggered, gameObject);
                    DOTween.Kill(this);
                    var failSequence = DOTween.Sequence().SetTarget(this);
                    // The ring turns the failed color, drains to zero over 1 s, then jumps to full
                    // with a pulse before the label swaps to the restart text.
                    failSequence.Append(DOTween.To(() => _ring.Color, c => _ring.Color = c, _ringFailedColor, 0.2f));
                    failSequence.Append(TweenDisplayedProgressTo(0, 1f));
                    failSequence.AppendCallback(() =>
                    {
                        // The ring jumps straight to full while still in the failed color, and the
                        // label reads 100% until it fades.
                        DisplayedProgress = 1;
                        _pulse.Pulse(0.4f);
                    });
                    failSequence.Append(_label.DOFade(0, 0.2f));
                    failSequence.AppendCallback(() =>
                    {
                        SetText(Configs.Strings.ProgressMeterRestart);
                        RuntimeManager.PlayOneShotAttached(Configs.Sound.ProgressMeterFailComplete, this.gameObject);
                    });
                    failSequence.Append(_label.DOFade(1, 0.2f));
                    break;
                default:
                    // Reached only by values outside the three declared members.
                    throw new ArgumentOutOfRangeException(nameof(buttonType), buttonType, null);
            }
        }

        public void AllowProgressDecrease()
        {
            // The window is measured in scaled game time.
            _allowProgressDecreaseUntil = Time.time + 10;
        }

        public void Reset()
        {
            _ring.Color = _originalRingColor;
            DisplayedProgress = 0;
            _canClick = false;
            _advanceToNextControlHint.SetActive(false);
        }

        public void OnAdvanceButtonPressed()
        {
            HandleClicked();
        }

        private void SetText(LocalizedString locString)
        {
            // The label changes only when the asynchronous lookup completes, not at the moment of
            // the call.
            locString.GetLocalizedStringAsync().Completed += handle => _label.text = handle.Result;
        }
        
        private void HandleClicked()
        {
            if (_canClick)
            {
                _canClick = false;
                _advanceToNextControlHint.SetActive(false);
                // With From(), the ring starts white and returns to its current color over 0.2 s.
                DOTween.To(() => _ring.Color, c => _ring.Color = c, Color.white, 0.2f).From();
                RuntimeManager.PlayOneShotAttached(Configs.Sound.ProgressMeterClicked, this.gameObject);
                _pulse.Pulse(0.4f);
                Main.Game.OnProgressIndicatorClicked();
            }
        }

        private Tweener TweenDisplayedProgressTo(float value, float duration)
        {
            // The linear ease and target this let DOTween.Kill(this) find the tween, including
            // when it is nested in a sequence.
            return DOTween.To(() => DisplayedProgress, v => DisplayedProgress = v, value, duration)
                .SetEase(Ease.Linear).SetTarget(this);
        }

        private void ShowContinue()
        {
            ShowFXAndButton(ButtonType.Continue);
        }

        private void ShowNextScene()
        {
            ShowFXAndButton(ButtonType.NextScene);
        }

        private void ShowRestart()
        {
            // Reports the failure to the game rather than starting the restart animation here.
            Main.Game.SetLevelFailed();
        }
    }
}

/*
 * Wraps a labelled pair of left and right buttons, exposing their texts as properties and their
 * clicks as events. A click on either button, or left/right move input while this object's
 * Selectable is active and interactable, plays the click sound and raises the matching event. On
 * disable, animated buttons are reset to their animator defaults.
 */
using FMODUnity;
using static PlantsGame.Configs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    public class DualButton : MonoBehaviour, IMoveHandler
    {
        [SerializeField] private Button _leftButton;
        [SerializeField] private Button _rightButton;
        [SerializeField] private TMP_Text _label;
        /// <summary>
        /// Fetched in Awake from this GameObject; OnMove needs it to be present.
        /// </summary>
        private Selectable _selectable;

        public string Label
        {
            get => _label.text;
            set => _label.text = value;
        }

        public string LeftActionLabel
        {
            get => _leftButton.GetComponentInChildren<TMP_Text>().text;
            set => _leftButton.GetComponentInChildren<TMP_Text>().text = value;
        }

        public string RightActionLabel
        {
            get => _rightButton.GetComponentInChildren<TMP_Text>().text;
            set => _rightButton.GetComponentInChildren<TMP_Text>().text = value;
        }

        /// <summary>
        /// Raised for real clicks and for left/right move input alike.
        /// </summary>
        public event Action LeftButtonClicked;
        public event Action RightButtonClicked;

        private void Awake()
        {
            _selectable = GetComponent<Selectable>();
            _leftButton.onClick.AddListener(HandleLeftButtonClicked);
            _rightButton.onClick.AddListener(HandleRightButtonClicked);
        }

        private void HandleLeftButtonClicked()
        {
            RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
            LeftButtonClicked?.Invoke();
        }

        private void HandleRightButtonClicked()
        {
            RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
            RightButtonClicked?.Invoke();
        }

        private void OnDisable()
        {
            if (_leftButton.transition == Selectable.Transition.Animation &&
                _leftButton.TryGetComponent(out Animator dualButtonLeftAnimator))
            {
                // Reverts the properties this animator drives to their default values, so the
                // button does not keep its last animated look.
                dualButtonLeftAnimator.WriteDefaultValues();
            }

            if (_rightButton.transition == Selectable.Transition.Animation &&
                _rightButton.TryGetComponent(out Animator dualButtonRightAnimator))
            {
                dualButtonRightAnimator.WriteDefaultValues();
            }
        }

        public void OnMove(AxisEventData eventData)
        {
            // Move input is ignored while this Selectable is inactive or non-interactable, so a
            // disabled row can't fire either action.
            if (!_selectable.IsActive() || !_selectable.IsInteractable())
            {
                return;
            }

            // Up and Down fall through unhandled; only Left and Right map to the two actions.
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    HandleLeftButtonClicked();
                    break;
                case MoveDirection.Right:
                    HandleRightButtonClicked();
                    break;
            }
        }
    }
}

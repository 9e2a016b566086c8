/*
 * Shows a sandbox-only button that toggles the catalog on click and plays an "Open" animation on
 * hover or on a held gamepad action. The button is active only while the game is in sandbox mode,
 * re-checked on every game state change. Hovering turns on the outlines, points the glove and sets
 * the animator flag; leaving undoes all three. The gamepad action's started handler runs a MEC
 * coroutine that waits 0.2 s and, if the action is still held, opens for 0.5 s, and the cancel
 * handler kills the coroutine and closes. The handlers are stored in fields so OnDestroy can
 * unsubscribe the same delegates.
 */
using System.Collections.Generic;
using FMODUnity;
using MEC;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlantsGame.UIObjects
{
    public class SandboxCatalogButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// Hashed once, so the animator calls do no string lookup.
        /// </summary>
        private static readonly int Open = Animator.StringToHash("Open");
        [SerializeField] private UnityEngine.InputSystem.InputActionReference _gamepadOpenCatalogAction;

        private CoroutineHandle _animHandle;
        private Animator _animator;
        private Outline[] _outlines;
        private System.Action<UnityEngine.InputSystem.InputAction.CallbackContext> _gamepadStarted, _gamepadCanceled;

        private void Awake()
        {
            // Only InSandboxMode decides visibility; the state argument is not used.
            Main.Game.GameStateChanged += state => gameObject.SetActive(Main.Game.InSandboxMode);
            _animator = GetComponentInChildren<Animator>();
            _outlines = GetComponentsInChildren<Outline>();
            // Outlines start hidden and are shown only while the pointer hovers.
            foreach (var outline in _outlines) outline.enabled = false;

            // The gamepad action is optional; without it only the pointer works.
            if (_gamepadOpenCatalogAction?.action != null)
            {
                _gamepadOpenCatalogAction.action.started += _gamepadStarted = ctx =>
                {
                    // Overwrite kills a still-running earlier animation and starts it fresh on
                    // each press.
                    _animHandle = Timing.RunCoroutineSingleton(DoOpenAnim(), _animHandle, SingletonBehavior.Overwrite);
                };
                _gamepadOpenCatalogAction.action.canceled += _gamepadCanceled = ctx =>
                {
                    Timing.KillCoroutines(_animHandle);
                    _animator.SetBool(Open, false);
                };
            }
        }

        private void OnDestroy()
        {
            // The action outlives this button, so its handlers go with the button.
            if (_gamepadOpenCatalogAction?.action != null)
            {
                _gamepadOpenCatalogAction.action.started -= _gamepadStarted;
                _gamepadOpenCatalogAction.action.canceled -= _gamepadCanceled;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            RuntimeManager.PlayOneShot(Configs.Sound.ButtonHoverSound);
            Main.Glove.PointAtObject(gameObject, Glove.Gesture.PointBasic);
            _animator.SetBool(Open, true);
            foreach (var outline in _outlines) outline.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Main.Glove.UnPointAtObject(gameObject);
            _animator.SetBool(Open, false);
            foreach (var outline in _outlines) outline.enabled = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks outside sandbox mode are ignored.
            if (Main.Game.InSandboxMode)
            {
                Main.UI.Catalog.SetVisible(!Main.UI.Catalog.Visible);
            }
        }

        private IEnumerator<float> DoOpenAnim()
        {
            yield return Timing.WaitForSeconds(0.2f);
            // A press released within 0.2 s has already been cancelled, so only a held press
            // opens.
            if (_gamepadOpenCatalogAction.action.IsPressed())
            {
                _animator.SetBool(Open, true);

                yield return Timing.WaitForSeconds(0.5f);
                _animator.SetBool(Open, false);
            }
        }
    }
}

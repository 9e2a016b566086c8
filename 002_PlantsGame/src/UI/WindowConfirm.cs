using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    /// <summary>
    /// Yes/no dialog on the same object as its Window. The action runs only on OK; cancel, the
    /// cancel button and closing from outside drop it. Flag the windows that open it with
    /// ReopenWhenOtherWindowClosed so they come back when it closes.
    /// </summary>
    public class WindowConfirm : MonoBehaviour
    {
        [SerializeField] private TMP_Text _header;
        [SerializeField] private TMP_Text _text;
        [SerializeField] private Button _okButton;
        [SerializeField] private Button _cancelButton;

        private Window _window;
        private Action _onOk;
        private bool _closeCurrentlyOpenedWindowAfterOk;

        /// <summary>
        /// Read on first use, since Show may come before this object's Awake when the window was
        /// hidden before it woke.
        /// </summary>
        private Window Window => _window != null ? _window : _window = GetComponent<Window>();

        private void Awake()
        {
            _okButton.onClick.AddListener(HandleOk);
            _cancelButton.onClick.AddListener(Close);
            Window.Closed += _ => _onOk = null;
        }

        /// <summary>
        /// closeCurrentlyOpenedWindowAfterOk also closes the window that was open under this one
        /// instead of returning to it.
        /// </summary>
        public void Show(LocalizedString header, LocalizedString text, Action onOk, bool showCancelButton = true,
            bool closeCurrentlyOpenedWindowAfterOk = false)
        {
            _header.text = header.GetLocalizedString();
            _text.text = text.GetLocalizedString();
            _okButton.gameObject.SetActive(true);
            _cancelButton.gameObject.SetActive(showCancelButton);
            _onOk = onOk;
            _closeCurrentlyOpenedWindowAfterOk = closeCurrentlyOpenedWindowAfterOk;
            Window.Open();
        }

        /// <summary>
        /// A message the caller closes itself, e.g. while a binding is being rebound.
        /// </summary>
        public void ShowWithoutButtons(LocalizedString header, LocalizedString text)
        {
            _header.text = header.GetLocalizedString();
            _text.text = text.GetLocalizedString();
            _okButton.gameObject.SetActive(false);
            _cancelButton.gameObject.SetActive(false);
            _onOk = null;
            Window.Open();
        }

        public void Close()
        {
            Window.Close();
        }

        /// <summary>
        /// The dialog closes before the action runs, so an action that opens a window is not
        /// undone by this close.
        /// </summary>
        private void HandleOk()
        {
            var onOk = _onOk;
            _onOk = null;

            if (_closeCurrentlyOpenedWindowAfterOk)
            {
                // Clearing the history keeps the window under this one from reopening.
                Main.UI.CloseWindow(false);
            }
            else
            {
                Close();
            }

            onOk?.Invoke();
        }
    }
}

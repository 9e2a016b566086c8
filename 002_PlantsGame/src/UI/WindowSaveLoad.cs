using System;
using System.Collections.Generic;
using System.Linq;
using PlantsGame.Saving;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    /// <summary>
    /// Save and load window, on the same object as its Window. The list starts with the new-save
    /// slot, then the saved games, then the autosaves, newest first. Clicking a slot selects it
    /// for load, overwrite, rename and delete, each asked through the confirm window; flag this
    /// window ReopenWhenOtherWindowClosed so it comes back after the question.
    /// </summary>
    public class WindowSaveLoad : MonoBehaviour
    {
        [SerializeField] private SavedGameButton _buttonPrefab;
        [SerializeField] private Transform _buttonsParent;
        [SerializeField] private RawImage _preview;
        [SerializeField] private TMP_InputField _nameInput;
        [SerializeField] private Button _loadButton;
        [SerializeField] private Button _overwriteButton;
        [SerializeField] private Button _renameButton;
        [SerializeField] private Button _deleteButton;

        private readonly List<SavedGameButton> _buttons = new List<SavedGameButton>();
        private Window _window;
        private SavedGameButton _selected;

        private void Awake()
        {
            _window = GetComponent<Window>();
            _window.Opened += _ => Refresh();

            _loadButton.onClick.AddListener(() => Confirm(Configs.Strings.ConfirmLoadHeader, Configs.Strings.ConfirmLoad, Load, true));
            _overwriteButton.onClick.AddListener(() => Confirm(Configs.Strings.ConfirmOverwriteHeader,
                Configs.Strings.ConfirmOverwrite, () => TrySave(() => SavedGames.SaveAndOverwrite(_selected.SavedGame))));
            _renameButton.onClick.AddListener(() => Confirm(Configs.Strings.ConfirmRenameHeader, Configs.Strings.ConfirmRename,
                () => SavedGames.Rename(_selected.SavedGame, _nameInput.text)));
            _deleteButton.onClick.AddListener(() => Confirm(Configs.Strings.ConfirmDeleteHeader, Configs.Strings.ConfirmDelete,
                () => SavedGames.Delete(_selected.SavedGame)));
        }

        /// <summary>
        /// The new-save slot saves at once; any other slot becomes the selection.
        /// </summary>
        public void OnButtonClicked(SavedGameButton button)
        {
            if (button.IsNewSavedGameButton)
            {
                TrySave(() => SavedGames.SaveNew());
                Refresh();
                return;
            }

            _selected = button;
            _nameInput.text = button.SavedGame.DisplayName;
            RefreshSelection();
        }

        /// <summary>
        /// Shows the thumbnail of the hovered or selected slot; null returns to the selection.
        /// </summary>
        public void PreviewSaveButton(SavedGameButton button)
        {
            var shown = button != null ? button : _selected;
            _preview.texture = shown != null && !shown.IsNewSavedGameButton ? shown.SavedGame.Thumbnail : null;
        }

        private void Refresh()
        {
            var files = SavedGames.GetSavedGames().Where(s => !s.IsAutoSave).Concat(SavedGames.GetAutoSaves()).ToList();
            var selectedFile = _selected != null ? _selected.SavedGame : null;
            _selected = null;

            for (var i = 0; i <= files.Count; i++)
            {
                if (i == _buttons.Count)
                {
                    _buttons.Add(Instantiate(_buttonPrefab, _buttonsParent, false));
                }

                var button = _buttons[i];
                button.gameObject.SetActive(true);
                button.IsNewSavedGameButton = i == 0;
                if (i > 0)
                {
                    button.SavedGame = files[i - 1];
                    if (files[i - 1] == selectedFile)
                    {
                        _selected = button;
                    }
                }
            }

            // Slots left over from a longer list are kept for reuse.
            for (var i = files.Count + 1; i < _buttons.Count; i++)
            {
                _buttons[i].gameObject.SetActive(false);
            }

            // Saving needs a level in play.
            _buttons[0].Button.interactable = Main.Game.InPlayingState;
            RefreshSelection();
        }

        private void RefreshSelection()
        {
            foreach (var button in _buttons)
            {
                button.Focused = button == _selected;
            }

            var hasSelection = _selected != null;
            var manualSave = hasSelection && !_selected.SavedGame.IsAutoSave;
            _loadButton.interactable = hasSelection;
            _overwriteButton.interactable = manualSave && Main.Game.InPlayingState;
            _renameButton.interactable = manualSave;
            _deleteButton.interactable = hasSelection;
            PreviewSaveButton(null);
        }

        /// <summary>
        /// The confirm window closes before the action, which reopens this window; the list is
        /// refreshed again after the action has changed the files.
        /// </summary>
        private void Confirm(LocalizedString header, LocalizedString text, Action action, bool closeAllAfterOk = false)
        {
            Main.UI.ConfirmWindow.Show(header, text, () =>
            {
                action();
                if (!closeAllAfterOk)
                {
                    Refresh();
                }
            }, true, closeAllAfterOk);
        }

        private void TrySave(Action save)
        {
            try
            {
                save();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Main.UI.ConfirmWindow.Show(Configs.Strings.CouldNotSaveHeader, Configs.Strings.CouldNotSave, null, false);
            }
        }

        /// <summary>
        /// All windows are closed by then; a saved game that cannot be read is reported.
        /// </summary>
        private void Load()
        {
            try
            {
                Main.Game.Load(_selected.SavedGame);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Main.UI.ConfirmWindow.Show(Configs.Strings.CorruptSavedGameHeader, Configs.Strings.CorruptSavedGame, null, false);
            }
        }
    }
}

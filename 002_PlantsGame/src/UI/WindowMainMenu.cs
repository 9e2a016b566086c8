/*
 * Runs the main menu by handing its window behaviour, events and visibility to a wrapped Window
 * component, and wires each menu button in Awake. Button handlers call into the game, UI and
 * profile objects reached through Main, and some close the menu before changing game state. Each
 * time the window opens, a handler refreshes the profile header, the switch-profile button, the
 * shown player name and which buttons can be pressed.
 */
using System;
using static PlantsGame.Configs;
using PlantsGame.Platforms;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    public class WindowMainMenu : MonoBehaviour, IWindow, IVisibilityToggle
    {
        [SerializeField]
        private Window _window;
        [SerializeField]
        private Button _continueButton;
        [SerializeField]
        private Button _restartLevelButton;
        [SerializeField]
        private Button _sandboxButton;
        [SerializeField]
        private Button _saveLoadButton;
        [SerializeField]
        private Button _levelSelectButton;
        [SerializeField]
        private Button _settingsButton;
        [SerializeField]
        private TMP_Text _profileHeader;
        [SerializeField]
        private Button _switchProfileButton;
        [SerializeField]
        private Button _joinDiscordButton;
        [SerializeField]
        private Button _sendFeedbackButton;
        [SerializeField]
        private Button _exitButton;

        /// <summary>
        /// Subscriptions pass straight through to the wrapped Window, so that Window holds and
        /// raises these handlers.
        /// </summary>
        public event Action<IWindow> Closed
        {
            add => _window.Closed += value;
            remove => _window.Closed -= value;
        }

        public event Action<IWindow> Opened
        {
            add => _window.Opened += value;
            remove => _window.Opened -= value;
        }

        public Button SendFeedbackButton => _sendFeedbackButton;
        public Button SaveLoadButton => _saveLoadButton;
        public Button SettingsButton => _settingsButton;
        public Button ExitButton => _exitButton;

        public bool ReopenWhenOtherWindowClosed => _window.ReopenWhenOtherWindowClosed;
        public bool PointerOverWindow => _window.PointerOverWindow;
        public Color OverlayColor => _window.OverlayColor;
        public bool Visible => _window.Visible;

        private void Awake()
        {
            // Continue only closes the menu and changes no game state.
            _continueButton.onClick.AddListener(() => { _window.Close(); });

            _levelSelectButton.onClick.AddListener(() =>
            {
                _window.Close();
                Main.Game.GoToOverworld(true);
            });

            // Unlike the level-select and restart handlers, this one does not close the window
            // itself.
            _sandboxButton.onClick.AddListener(() =>
            {
                Main.Game.GoToSandbox(true);
            });

            _switchProfileButton.onClick.AddListener(() =>
            {
                // The profile switch runs only if the player confirms, and the null-conditional
                // call skips it when no profile exists at that moment.
                Main.UI.ConfirmWindow.Show(
                    Strings.ConfirmSwitchUserHeader,
                    Strings.ConfirmSwitchUser,
                    () => { Main.PlayerProfile?.SwitchProfile(); },
                    closeCurrentlyOpenedWindowAfterOk: true
                );
            });

            _joinDiscordButton.onClick.AddListener(() =>
            {
                // With a gamepad active, a QR-code window opens instead of the invite link opening
                // in the browser.
                if (Main.InputHandler.UsingGamepad)
                    Main.UI.DiscordQRCodeWindow.Open();
                else
                    Application.OpenURL(Game.DiscordInviteLink);
            });
            
            _restartLevelButton.onClick.AddListener(() =>
            {
                _window.Close();
                Main.Game.RestartLevel(true);
            });

            ExitButton.onClick.AddListener(Application.Quit);

            // Restart and level select are enabled only in the playing state, and the sandbox
            // button is disabled while already in sandbox mode. With no profile, the header and
            // the switch-profile button are both hidden.
            _window.Opened += _ =>
            {
                if (Main.PlayerProfile == null)
                    _profileHeader.gameObject.SetActive(false);
                else
                    _profileHeader.gameObject.SetActive(Main.PlayerProfile.ShowProfileInMenu);
                _switchProfileButton.gameObject.SetActive(Main.PlayerProfile != null &&
                                                          Main.PlayerProfile.ShowProfileInMenu);

                SetPlayerName();

                _restartLevelButton.interactable = Main.Game.InPlayingState;
                _levelSelectButton.interactable = Main.Game.InPlayingState;
                _sandboxButton.interactable = !Main.Game.InSandboxMode;
            };

            // The name-change subscription is made only if a profile exists when Awake runs.
            // Either way, the name is refreshed each time the window opens.
            if (Main.PlayerProfile != null)
                Main.PlayerProfile.PlayerNameChanged += SetPlayerName;
        }

        /// <summary>
        /// Shows the profile's player name when it is non-empty. Otherwise it starts loading the
        /// localized not-signed-in string and sets the header once that load completes.
        /// </summary>
        private void SetPlayerName()
        {
            if (!string.IsNullOrEmpty(Main.PlayerProfile?.PlayerName))
                _profileHeader.text = Main.PlayerProfile!.PlayerName;
            else
                Strings.PlatformNotSignedIn
                    .GetLocalizedStringAsync()
                    .Completed += handle => _profileHeader.text = handle.Result;
        }

        public void Open() => _window.Open();
        public void Close() => _window.Close();
        public void ProcessCancel() => _window.ProcessCancel();

        public void SetVisible(bool value, bool instant = false) => _window.SetVisible(value, instant);
    }
}

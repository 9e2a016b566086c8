/*
 * Drives the boot scene. Awake registers the loader and input handler on Main. The Start coroutine
 * then sets up storage and options, plays the splash screen, waits for the player profile, and
 * optionally waits for a button press. It loads the Main scene additively and finally unloads its
 * own scene. WaitingForPlayerToPressButton is shared between the coroutine and a local input
 * callback, and the coroutine only moves on once the Main load is done and that flag is false.
 */
using System.Collections;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using PlantsGame.Input;
using PlantsGame.Platforms;
using PlantsGame.PlayerOptions;
using PlantsGame.Saving;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PlantsGame {
    public class Loader : MonoBehaviour {
        /// <summary>
        /// Set true when the start prompt appears and cleared by the start action's callback. The
        /// scene-load loop polls it.
        /// </summary>
        public bool WaitingForPlayerToPressButton { get; private set; }

        #region Unity events

        /// <summary>
        /// Runs before Start, so Main.Loader and Main.InputHandler are set before any coroutine
        /// step. The label and prompt start empty and hidden so nothing shows during the splash.
        /// </summary>
        private void Awake() {
            Main.Loader = this;
            Main.InputHandler = InputHandler.Create();
            _welcomePlayerLabel.text = "";
            _welcomePlayerLabel.gameObject.SetActive(false);
            _buttonToStartPrompt.gameObject.SetActive(false);
        }

        private IEnumerator Start() {
            _ = Main.PlayerProfile; // Make sure profile provider is instantiated
            // A backend already assigned on Main is kept, and the default file backend is created
            // only when none exists.
            if(Main.StorageBackend == null)
                Main.StorageBackend = DefaultFileStorageBackend.Create();

            // Make sure option values are applied
            Option.GlobalVolume.ValueChanged += volume => RuntimeManager.GetBus("bus:/").setVolume(volume);
            // Passes a callback that applies the stored global volume to the bus. The ValueChanged
            // handler above keeps the bus in step with later changes.
            Option.Initialize(() => {
                Bus masterBus = RuntimeManager.GetBus("bus:/");
                float globalVolumeSetting = Option.GlobalVolume.Value;
                masterBus.setVolume(globalVolumeSetting);
            });

            // Start Splash Screen
            yield return null; // For some reason, we have to wait 2 extra frames...
            yield return null;
            yield return null;

            SplashScreen.Begin(); // Now that everything is initialized, show the splash screen
            RuntimeManager.PlayOneShot(Configs.Sound.SplashScreenSound);
            // SplashScreen.Draw is called once per frame until the splash finishes, so this loop
            // holds the coroutine for the whole splash.
            while (!SplashScreen.isFinished) {
                SplashScreen.Draw();
                yield return null;
            }

            // Wait for player profile to be ready
            while (Main.PlayerProfile is { IsReady: false }) {
                yield return null;
            }

            // Should we wait for player input before starting the main game?
            if (Main.PlayerProfile is { WaitForButtonPressToStart: true }) {
                WaitingForPlayerToPressButton = true;
                _buttonToStartAction.action.Enable();
                _buttonToStartAction.action.performed += OnButtonToStartPressed;

                // Should we give them a button to push and tell them to use it to make sure we don't lose progress?
                if (Main.PlayerProfile is { SignedIn: false, ProgressIsLostIfNoPlayerSignedIn: true }) {
                    // The text arrives asynchronously, so it may appear after the label has
                    // already become visible and started fading in.
                    Configs.Strings.PlatformNoPlayerWarning.GetLocalizedStringAsync().Completed += handle => {
                        _welcomePlayerLabel.text = handle.Result;
                    };
                }
                // Or...
                else {
                    // The argument fills the localized welcome text, and a null player name falls
                    // back to the placeholder.
                    Configs.Strings.PlatformWelcome.Arguments =
                        new object[] { Main.PlayerProfile?.PlayerName ?? "[unknown player]" };
                    Configs.Strings.PlatformWelcome.GetLocalizedStringAsync().Completed += handle => {
                        _welcomePlayerLabel.text = handle.Result;
                    };
                }

                _welcomePlayerLabel.gameObject.SetActive(true);
                // From() tweens alpha from 0 up to the label's current value, giving a 0.65 second
                // fade-in that the wait below matches.
                _welcomePlayerLabel.DOFade(0f, 0.65f).From();
                _buttonToStartPrompt.gameObject.SetActive(true);
                _buttonToStartPrompt.DOFade(0f, 0.65f).From();
                yield return new WaitForSeconds(0.65f);
            }

            Debug.Log($"F{Time.frameCount} Splash Screen End. Loading Main Scene");
            // Loading starts while the player may still be at the prompt. The loop waits for both
            // the scene load and the button press, so either one can finish first.
            AsyncOperation loadOp = SceneManager.LoadSceneAsync("Main", LoadSceneMode.Additive);
            while (!loadOp.isDone || WaitingForPlayerToPressButton) {
                yield return null;
            }
            // The action is shared with the game, so only the handler goes.
            _buttonToStartAction.action.performed -= OnButtonToStartPressed;

            // The label is active only if the prompt path ran, so the fade-out happens only in
            // that case.
            if (_welcomePlayerLabel.gameObject.activeSelf) {
                _welcomePlayerLabel.DOFade(0f, 0.6f);
                _buttonToStartPrompt.DOFade(0f, 0.6f);
            }

            yield return null;
            yield return null;
            // After two more frames the overlay fades out over one second. The wait below lets
            // that fade finish before the loader's own scene is unloaded.
            _overlayGraphic.DOFade(0f, 1f);

            yield return new WaitForSeconds(1);

            SceneManager.UnloadSceneAsync(gameObject.scene);

            // A local function subscribed to the action's performed event. It clears the flag that
            // the load loop polls.
            void OnButtonToStartPressed(InputAction.CallbackContext ctx) {
                Debug.Log($"F{Time.frameCount} Button To Start Pressed");
                WaitingForPlayerToPressButton = false;
            }
        }

        #endregion

        #region Inspector

        [SerializeField] private Graphic _overlayGraphic;
        [SerializeField] private TMP_Text _welcomePlayerLabel;
        /// <summary>
        /// Enabled in Start when a button press is required. Its performed event carries the start
        /// press.
        /// </summary>
        [SerializeField] private InputActionReference _buttonToStartAction;
        [SerializeField] private Graphic _buttonToStartPrompt;

        #endregion
    }
}

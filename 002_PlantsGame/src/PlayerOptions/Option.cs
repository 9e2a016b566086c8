/*
 * Groups the player option assets into one ScriptableObject whose static accessors read the fields
 * of the Configs.Option instance on every call. Initialize waits for Prefs to be ready, then loads
 * every listed option's stored value, then raises every option's change notification, and only
 * then calls onLoaded. The two loops are separate so that every option already holds its loaded
 * value before any listener is notified. RecordingCameraOption names the integer values that the
 * recording camera motion option is compared against.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PlantsGame.PlayerOptions
{
    /// <summary>
    /// Values of Option.RecordingCameraMotion, an OptionMulti whose option values are these.
    /// </summary>
    public static class RecordingCameraOption
    {
        public const int FreeCam = 0;
        public const int TurnToIsland = 1;
    }

    /// <summary>
    /// The asset listing every player option (Configs.Option). The static accessors reach the
    /// option assets it holds, for example Option.GlobalVolume.Value.
    /// </summary>
    [CreateAssetMenu(menuName = "Ixbelor/Player Options/Option List", fileName = "Options")]
    public class Option : ScriptableObject
    {
        /// <summary>
        /// Header only groups fields in the Unity Inspector and has no effect at runtime.
        /// </summary>
        [Header("Audio and language")]
        [SerializeField] private OptionFloat _globalVolume;
        [SerializeField] private OptionFloat _musicVolume;
        [SerializeField] private OptionLanguage _language;

        [Header("Controls")]
        [SerializeField] private OptionBool _controlHints;
        [SerializeField] private OptionBool _autoGrabNextItem;
        [SerializeField] private OptionBool _enableSelectingProps;
        [SerializeField] private OptionBool _autoFocusSandboxCamera;
        [SerializeField] private OptionFloat _gamepadCursorSensitivity;
        [SerializeField] private OptionBool _gamepadInvertCameraHorizontal;
        [SerializeField] private OptionBool _gamepadInvertCameraVertical;
        [SerializeField] private OptionBool _gamepadInvertPhotoModeHorizontal;
        [SerializeField] private OptionBool _gamepadInvertPhotoModeVertical;

        [Header("Photo mode")]
        [SerializeField] private OptionFloat _lookSensitivity;
        [SerializeField] private OptionFloat _flySpeed;
        [SerializeField] private OptionBool _growPlantsWhileRecording;
        [SerializeField] private OptionMulti _recordingCameraMotion;
        [SerializeField] private OptionMulti _recordingAspectRatio;
        [SerializeField] private OptionBool _recording60FPS;
        [SerializeField] private OptionBool _recordingSuperSample;

        /// <summary>
        /// Nothing is cached here, so each static accessor resolves Configs.Option again and works
        /// only once Configs can supply that asset.
        /// </summary>
        private static Option Instance => Configs.Option;

        public static OptionFloat GlobalVolume => Instance._globalVolume;
        public static OptionFloat MusicVolume => Instance._musicVolume;
        public static OptionLanguage Language => Instance._language;
        public static OptionBool ControlHints => Instance._controlHints;
        public static OptionBool AutoGrabNextItem => Instance._autoGrabNextItem;
        public static OptionBool EnableSelectingProps => Instance._enableSelectingProps;
        public static OptionBool AutoFocusSandboxCamera => Instance._autoFocusSandboxCamera;
        public static OptionFloat GamepadCursorSensitivity => Instance._gamepadCursorSensitivity;
        public static OptionBool GamepadInvertCameraHorizontal => Instance._gamepadInvertCameraHorizontal;
        public static OptionBool GamepadInvertCameraVertical => Instance._gamepadInvertCameraVertical;
        public static OptionBool GamepadInvertPhotoModeHorizontal => Instance._gamepadInvertPhotoModeHorizontal;
        public static OptionBool GamepadInvertPhotoModeVertical => Instance._gamepadInvertPhotoModeVertical;
        public static OptionFloat LookSensitivity => Instance._lookSensitivity;
        public static OptionFloat FlySpeed => Instance._flySpeed;
        public static OptionBool GrowPlantsWhileRecording => Instance._growPlantsWhileRecording;
        public static OptionMulti RecordingCameraMotion => Instance._recordingCameraMotion;
        public static OptionMulti RecordingAspectRatio => Instance._recordingAspectRatio;
        public static OptionBool Recording60FPS => Instance._recording60FPS;
        public static OptionBool RecordingSuperSample => Instance._recordingSuperSample;

        /// <summary>
        /// A new array is built on every access, so Initialize's two loops build two arrays. An
        /// option field that is added above but not listed here is neither loaded nor announced by
        /// Initialize.
        /// </summary>
        private IEnumerable<OptionValue> All => new OptionValue[]
        {
            _globalVolume, _musicVolume, _language, _controlHints, _autoGrabNextItem,
            _enableSelectingProps, _autoFocusSandboxCamera, _gamepadCursorSensitivity,
            _gamepadInvertCameraHorizontal, _gamepadInvertCameraVertical,
            _gamepadInvertPhotoModeHorizontal, _gamepadInvertPhotoModeVertical, _lookSensitivity,
            _flySpeed, _growPlantsWhileRecording, _recordingCameraMotion, _recordingAspectRatio,
            _recording60FPS, _recordingSuperSample
        };

        /// <summary>
        /// Loads Prefs, then every option's stored value, then announces each value so listeners
        /// that subscribed before loading catch up; onLoaded runs last.
        /// </summary>
        public static void Initialize(Action onLoaded)
        {
            // All of the loading runs inside the callback that Prefs.Initialize receives, so no
            // option is read from Prefs before Prefs has initialized. Whether this happens during
            // this call or later depends on Prefs.
            Prefs.Initialize(() =>
            {
                // Every option is loaded before any is announced. A listener that reacts to one
                // option can therefore read the other options and see loaded values rather than
                // defaults.
                foreach (var option in Instance.All) option.LoadValue();
                foreach (var option in Instance.All) option.CallValueChanged();
                // Callers may pass null when they need no completion callback.
                onLoaded?.Invoke();
            });
        }
    }
}

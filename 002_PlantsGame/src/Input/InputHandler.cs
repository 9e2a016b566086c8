/*
 * Routes player input from Unity's Input System into the game. It owns the generated Controls
 * action maps and enables a subset of them according to a priority of photo-mode, menu, game and
 * overworld flags, and it wires many action callbacks to game, UI, photo-mode and overworld calls.
 * After every input update it merges the system mouse and the gamepad stick into one pointer
 * position, writes that position into an added virtual mouse device and moves the glove. DoUpdate,
 * called each frame from outside, drives the camera, zoom, prop rotation and held-item motion,
 * while Hover, Grab, Release and Select keep the hovered, active, held and selected item states in
 * step with the glove. Create must run first to build the controls, and OnGameInitialized later
 * subscribes to game and UI events and loads saved binding overrides from prefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Ixbelor.Utils;
using PlantsGame.Blocks;
using PlantsGame.PlayerOptions;
using PlantsGame.UI;
using PlantsGame.UIObjects;
using static PlantsGame.UIObjects.Glove;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;
using Mouse = UnityEngine.InputSystem.Mouse;
using Prefs = PlantsGame.PlayerOptions.Prefs;

namespace PlantsGame.Input
{
    public class InputHandler : MonoBehaviour, IDebugPanel
    {
        /// <summary>
        /// Prefs key for the JSON of all binding overrides: read by TryLoadBindingOverrides,
        /// written by OnBindingOverrideChanged and deleted by ResetAllBindingOverrides.
        /// </summary>
        private const string BindingOverridesPrefsKey = "BindingOverrides";
        public const string KeyboardAndMouse = "Keyboard And Mouse";
        public const string Gamepad = "Gamepad";

        /// <summary>
        /// Starts as Undefined, which SetControlMode never computes, so the first SetControlMode
        /// call always differs from it and applies one full enable/disable set to the action maps.
        /// </summary>
        private InputHandlerControlMode _controlMode = InputHandlerControlMode.Undefined;

        private GameConfig _gameConfig;
        /// <summary>
        /// Collects recent normalised pointer positions during a camera drag and returns a smoothed
        /// velocity over the configured number of pointer-smoothing frames.
        /// </summary>
        private SmoothMomentum _dragSmoother;

        /// <summary>
        /// Cached screen size, replaced by HandleScreenSizeChanged; used to test whether the real
        /// mouse is inside the window and to clamp the gamepad-driven pointer.
        /// </summary>
        private int _screenWidth;
        private int _screenHeight;

        private Controls _controls;

        private InputActionMap _uiActions;
        private InputActionMap _menuActions;
        private InputActionMap _gameActions;
        private InputActionMap _cameraActions;
        private InputActionMap _photoModeActions;
        private InputActionMap _overworldActions;

        /// <summary>
        /// Backing flags for the four mode properties; SetControlMode combines them by priority to
        /// pick the single active control mode.
        /// </summary>
        private bool _inGame;
        private bool _inMenu;
        private bool _inPhotoMode;
        private bool _inOverworld;

        public InputControlScheme ControlSchemeKeyboardAndMouse { get; private set; }
        public InputControlScheme ControlSchemeGamepad { get; private set; }

        /// <summary>
        /// Cleared to zero on every Grab so a newly held item starts with no carried-over velocity.
        /// </summary>
        public Vector3 HeldItemVelocity { get; set; }

        public event Action<InputAction> BindingChanged;
        public event Action InputDeviceChanged;
        public event Action InputDeviceConnected;
        public event Action<InteractableItem> ItemGrabbed;
        public event Action<InteractableItem> ItemReleased;
        public event Action SelectedItemChanged;

        // Pointer

        public Vector2 MousePosition => _mousePosition;

        /// <summary>
        /// The first native mouse found at startup; its movement is read directly in
        /// AfterInputUpdate.
        /// </summary>
        private Mouse _systemMouse;
        /// <summary>
        /// Added device that receives the merged pointer position, deltas and gamepad clicks, so
        /// mouse and gamepad both appear as one mouse to anything reading it.
        /// </summary>
        private Mouse _virtualMouse;
        /// <summary>
        /// False when the real mouse lies outside the window or the app is unfocused; DoUpdate does
        /// nothing while it is false, and any gamepad stick motion sets it back to true.
        /// </summary>
        private bool _pointerInsideWindow;
        private bool _movingCamera;
        private Vector2 _mousePosition;
        private Vector2 _lastMousePosition;
        /// <summary>
        /// Screen position where the drag button went down; a camera drag begins only after the
        /// mouse moves more than 5 pixels away from it.
        /// </summary>
        private Vector2 _mousePressPosition;
        /// <summary>
        /// InputState time of the previous AfterInputUpdate, giving the elapsed time used to scale
        /// gamepad cursor motion.
        /// </summary>
        private double _lastInputTime;
        /// <summary>
        /// Time.time of the frame where a gamepad rotate input was performed; continuous rotation
        /// only begins 0.2 seconds after it.
        /// </summary>
        private float _startRotatePropTime;

        // Menu Navigation

        public bool LogInteractions { get; set; }

        public bool CanInteractWithGame => _controlMode == InputHandlerControlMode.Game;
        public bool IsHoldingItem => ActiveItem != null && ActiveItem.Held;
        /// <summary>
        /// Both the DualShock and the Xbox-style device types count as gamepad here.
        /// </summary>
        public bool UsingGamepad => CurrentDeviceType != ControlDeviceType.KeyboardAndMouse;

        public InputDevice AnyConnectedGamepad { get; private set; }
        public InputDevice AnyConnectedKeyboard { get; private set; }
        public InputDevice LastUsedDevice { get; private set; }
        public ControlDeviceType CurrentDeviceType { get; private set; }

        public InteractableItem ActiveItem { get; private set; }
        public InteractableItem HoveredItem { get; private set; }

        /// <summary>
        /// Set when a press has been claimed by a grab, use, put, poke, gizmo transform or camera
        /// drag; DoUpdate clears it once both GrabUse and DragMoveCamera are released, so one press
        /// never triggers a second action such as putting an item down.
        /// </summary>
        public bool CurrentClickConsumed { get; private set; }

        /// <summary>
        /// Reports and switches the enabled state of the single ScrollGamepad action, separately
        /// from whether the Menu map as a whole is enabled.
        /// </summary>
        public bool EnableGamepadScrolling
        {
            get => _controls.Menu.ScrollGamepad.enabled;
            set
            {
                if (value) _controls.Menu.ScrollGamepad.Enable();
                else _controls.Menu.ScrollGamepad.Disable();
            }
        }

        /// <summary>
        /// Disabling applies an override with an empty path to the left-stick binding of UI
        /// Navigate so the stick stops navigating; enabling removes that override. The getter
        /// treats any override on that binding as disabled, and the binding index comes from
        /// BindActions.
        /// </summary>
        private bool EnableLeftStickNavigateMenus
        {
            get => !_controls.UI.Navigate.bindings[_navigateLeftStickBinding].hasOverrides;
            set
            {
                if (value) _controls.UI.Navigate.RemoveBindingOverride(_navigateLeftStickBinding);
                else _controls.UI.Navigate.ApplyBindingOverride(_navigateLeftStickBinding, "");
            }
        }

        /// <summary>
        /// Acts only on real transitions; entering a camera drag switches the glove to its drag
        /// state and clears the current hover so no item stays highlighted while the camera moves.
        /// </summary>
        private bool MovingCamera
        {
            get => _movingCamera;
            set
            {
                if (_movingCamera != value)
                {
                    _movingCamera = value;
                    Main.Glove.SetDragCamera(value);
                    
                    if (value && HoveredItem != null)
                    {
                        UnHover(HoveredItem);
                    }
                }
            }
        }

        /// <summary>
        /// Each of these setters recomputes the control mode even when the value is unchanged;
        /// SetControlMode does nothing further if the resulting mode is the same.
        /// </summary>
        private bool InGame
        {
            get => _inGame;
            set
            {
                _inGame = value;
                SetControlMode();
            }
        }

        private bool InMenu
        {
            get => _inMenu;
            set
            {
                _inMenu = value;
                SetControlMode();
            }
        }

        public bool InPhotoMode
        {
            get => _inPhotoMode;
            set
            {
                _inPhotoMode = value;
                SetControlMode();
            }
        }

        public bool InOverworld
        {
            get => _inOverworld;
            set
            {
                _inOverworld = value;
                SetControlMode();
            }
        }

        /// <summary>
        /// Removes the virtual mouse from the input system if it is still registered and makes sure
        /// the system mouse device is enabled again.
        /// </summary>
        private void OnDisable()
        {
            if (_virtualMouse != null && _virtualMouse.added)
            {
                InputSystem.RemoveDevice(_virtualMouse);
            }

            if (_systemMouse != null)
            {
                InputSystem.EnableDevice(_systemMouse);
            }
        }

        /// <summary>
        /// Unsubscribes the per-update pointer handler added in OnGameInitialized.
        /// </summary>
        private void OnApplicationQuit()
        {
            InputSystem.onAfterUpdate -= AfterInputUpdate;
        }

        /// <summary>
        /// Immediate-mode GUI showing the current mode, drag positions, aim-assist candidate count,
        /// active and hovered items, the click-consumed flag and the EventSystem's selected object.
        /// </summary>
        public void DrawDebugPanel()
        {
            GUILayout.Label($"Mode: {_controlMode} {(UsingGamepad ? "(Gamepad)" : "")}");

            LogInteractions = GUILayout.Toggle(LogInteractions, "Log Interactions");
            GUILayout.Label(MovingCamera ? $"MovingCamera: ({_lastMousePosition} - {_mousePosition})" : "MovingCamera: false");
            GUILayout.Label($"Aim Assist: {_aimAssistInteractables.Count} items");
            GUILayout.Label($"Active: {(ActiveItem != null ? $"{ActiveItem} ({ActiveItem.PrintStatus()})" : " -")}");
            GUILayout.Label($"Hovered: {(HoveredItem != null ? $"{HoveredItem} ({HoveredItem.PrintStatus()})" : " -")}");
            GUILayout.Label($"Click Consumed: {CurrentClickConsumed}");
            GUILayout.Label($"Selected GO: {EventSystem.current.currentSelectedGameObject}");
        }

        /// <summary>
        /// Builds the handler on its own GameObject kept across scene loads and initializes the
        /// controls before returning it, so callers get a handler whose action maps already exist.
        /// </summary>
        public static InputHandler Create()
        {
            var input = new GameObject("INPUT HANDLER");
            DontDestroyOnLoad(input);
            InputHandler handler = input.AddComponent<InputHandler>();
            handler.Initialize();
            return handler;
        }

        /// <summary>
        /// Expects Main.Game, Main.UI, Main.Glove, Main.Overworld and the options to exist; the
        /// anonymous handlers subscribed here stay attached for the handler's lifetime.
        /// </summary>
        public void OnGameInitialized()
        {
            InputSystem.onAfterUpdate += AfterInputUpdate;
            Game.ScreenSizeChanged += HandleScreenSizeChanged;

            // A state change sets InGame for Playing or Sandbox and refreshes InOverworld; each
            // assignment calls SetControlMode, so the mode is recomputed twice per state change.
            Main.Game.GameStateChanged += (state) =>
            {
                InGame = state == GameState.Playing || state == GameState.Sandbox;
                InOverworld = Main.Overworld.Active;
            };

            Main.UI.AnyWindowOpened += () =>
            {
                InMenu = true;
            };

            Main.UI.AllWindowsClosed += () =>
            {
                InMenu = false;
            };

            // The pointer starts at the screen centre, e.g. a 1920x1080 screen gives (960, 540),
            // and the glove is placed there before any input arrives.
            _mousePosition.x = Screen.width * 0.5f;
            _mousePosition.y = Screen.height * 0.5f;
            Main.Glove.SetScreenPosition(_mousePosition);

            // Load settings.
            Option.GamepadInvertCameraHorizontal.ValueChanged += UpdateStickInversion;
            Option.GamepadInvertCameraVertical.ValueChanged += UpdateStickInversion;
            Option.GamepadInvertPhotoModeHorizontal.ValueChanged += UpdateStickInversion;
            Option.GamepadInvertPhotoModeVertical.ValueChanged += UpdateStickInversion;
            
            // Saved overrides are applied to the shared actions asset, then the mode is recomputed
            // now that the game-state and window handlers are in place.
            TryLoadBindingOverrides();
            SetControlMode();
        }

        /// <summary>
        /// Only one tabbable is tracked; a new registration replaces the previous one.
        /// </summary>
        public void RegisterTabbable(ITabbable tabbable)
        {
            _currentTabbable = tabbable;
        }

        /// <summary>
        /// Clears only when the caller is the current tabbable, so a late deregistration from an
        /// older one cannot remove a newer registration.
        /// </summary>
        public void DeregisterTabbable(ITabbable tabbable)
        {
            if (_currentTabbable == tabbable)
            {
                _currentTabbable = null;
            }
        }

        /// <summary>
        /// Order matters: Controls is built from the shared actions asset before BindActions caches
        /// its maps, and SetControlMode runs last because it enables and disables those cached
        /// maps.
        /// </summary>
        private void Initialize()
        {
            _controls = new Controls(Configs.Actions);

            EnhancedTouchSupport.Enable();

            _screenWidth = Screen.width;
            _screenHeight = Screen.height;
            _pointerInsideWindow = true;

            _aimAssistInteractables = new List<InteractableItem>();

            _gameConfig = Configs.Game;
            _dragSmoother = new SmoothMomentum(_gameConfig.PointerSmoothingFrames);

            // Set up the mouse.
            foreach (var device in InputSystem.devices)
            {
                // Only the first native mouse is kept; any later mice are just logged.
                if (_systemMouse == null && device.native && device is Mouse mouse)
                {
                    _systemMouse = mouse;
                }
                
                Debug.Log($"Connected Device: {device.GetType()} {device.displayName} {device}");
            }
            
            _virtualMouse = (Mouse) InputSystem.AddDevice("VirtualMouse");

            // Starts in keyboard-and-mouse mode when a native mouse exists, otherwise assumes an
            // Xbox-style gamepad until SetUsedDevice sees real input.
            CurrentDeviceType = _systemMouse != null ? ControlDeviceType.KeyboardAndMouse : ControlDeviceType.GamepadXbox;
            
            InputSystem.onDeviceChange += HandleInputDeviceChanged;

            FindConnectedDevices();
            BindActions();
            SetControlMode();

            Debug.Log($"InputHandler Initialized. ControlMode: {_controlMode}");
        }

        /// <summary>
        /// Multipliers of 1 or -1 applied to gamepad stick input for the game camera and the
        /// photo-mode look.
        /// </summary>
        private float _gamepadInvertCameraHorizontal = 1;
        private float _gamepadInvertCameraVertical = 1;
        private float _gamepadInvertPhotoModeHorizontal = 1;
        private float _gamepadInvertPhotoModeVertical = 1;
        /// <summary>
        /// Recomputes all four multipliers from the current option values whenever any one of them
        /// changes, so the passed value itself is not used.
        /// </summary>
        private void UpdateStickInversion(bool value)
        {
            _gamepadInvertCameraHorizontal = Option.GamepadInvertCameraHorizontal.Value ? -1 : 1;
            _gamepadInvertCameraVertical = Option.GamepadInvertCameraVertical.Value ? -1 : 1;
            _gamepadInvertPhotoModeHorizontal = Option.GamepadInvertPhotoModeHorizontal.Value ? -1 : 1;
            _gamepadInvertPhotoModeVertical = Option.GamepadInvertPhotoModeVertical.Value ? -1 : 1;
        }

        /// <summary>
        /// Any device change (added, removed, reconnected and so on) triggers a full rescan.
        /// </summary>
        private void HandleInputDeviceChanged(InputDevice device, InputDeviceChange change)
        {
            FindConnectedDevices();
        }

        /// <summary>
        /// Raises InputDeviceConnected only when the first gamepad or first keyboard in the device
        /// list differs from the stored one, including when it becomes null on disconnect.
        /// </summary>
        private void FindConnectedDevices()
        {
            var gamepad = InputSystem.devices.FirstOrDefault(d => d is UnityEngine.InputSystem.Gamepad);
            var keyboard = InputSystem.devices.FirstOrDefault(d => d is Keyboard);
            if (AnyConnectedGamepad != gamepad || AnyConnectedKeyboard != keyboard)
            {
                AnyConnectedGamepad = gamepad;
                AnyConnectedKeyboard = keyboard;
                InputDeviceConnected?.Invoke();
            }
        }

        /// <summary>
        /// Priority runs photo mode, then menu, then game, then overworld; e.g. opening a window
        /// while Playing gives Menu, and photo mode wins even with a window open. Every mode except
        /// None keeps the UI map enabled, and only Menu lets the left stick navigate.
        /// </summary>
        private void SetControlMode()
        {
            var newMode = InPhotoMode ? InputHandlerControlMode.PhotoMode :
                InMenu ? InputHandlerControlMode.Menu :
                InGame ? InputHandlerControlMode.Game :
                InOverworld ? InputHandlerControlMode.Overworld :
                InputHandlerControlMode.None;

            if (_controlMode != newMode)
            {
                _controlMode = newMode;
                switch (_controlMode)
                {
                    // None disables every map, including UI, so even the menu, cancel and debug
                    // actions stop responding.
                    case InputHandlerControlMode.None:
                        _uiActions.Disable();
                        _menuActions.Disable();
                        _gameActions.Disable();
                        _cameraActions.Disable();
                        _photoModeActions.Disable();
                        _overworldActions.Disable();
                        EnableLeftStickNavigateMenus = false;
                        break;
                    case InputHandlerControlMode.Game:
                        _uiActions.Enable();
                        _menuActions.Disable();
                        _gameActions.Enable();
                        _cameraActions.Enable();
                        _photoModeActions.Disable();
                        _overworldActions.Disable();
                        EnableLeftStickNavigateMenus = false;
                        break;
                    case InputHandlerControlMode.Menu:
                        _uiActions.Enable();
                        _menuActions.Enable();
                        _gameActions.Disable();
                        _cameraActions.Disable();
                        _photoModeActions.Disable();
                        _overworldActions.Disable();
                        EnableLeftStickNavigateMenus = true;
                        break;
                    case InputHandlerControlMode.PhotoMode:
                        _uiActions.Enable();
                        _menuActions.Disable();
                        _gameActions.Disable();
                        _cameraActions.Disable();
                        _photoModeActions.Enable();
                        _overworldActions.Disable();
                        EnableLeftStickNavigateMenus = false;
                        break;
                    // The overworld reuses the camera map, which supplies the zoom and drag
                    // actions read in UpdateGameAndCameraControls.
                    case InputHandlerControlMode.Overworld:
                        _uiActions.Enable();
                        _menuActions.Disable();
                        _gameActions.Disable();
                        _cameraActions.Enable();
                        _photoModeActions.Disable();
                        _overworldActions.Enable();
                        EnableLeftStickNavigateMenus = false;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Used by StartUse so that beginning to use an item ends any camera drag in progress.
        /// </summary>
        private void CancelMoveCamera()
        {
            MovingCamera = false;
        }

        /// <summary>
        /// Enables every map once while caching it; SetControlMode, run right after in Initialize,
        /// narrows them to the current mode. The callbacks added here are anonymous and stay for
        /// the handler's lifetime.
        /// </summary>
        private void BindActions()
        {
            ControlSchemeKeyboardAndMouse = _controls.KeyboardAndMouseScheme;
            ControlSchemeGamepad = _controls.GamepadScheme;

            _uiActions = _controls.UI;
            _uiActions.Enable();

            _menuActions = _controls.Menu;
            _menuActions.Enable();

            _gameActions = _controls.Game;
            _gameActions.Enable();

            _cameraActions = _controls.Camera;
            _cameraActions.Enable();

            _photoModeActions = _controls.PhotoMode;
            _photoModeActions.Enable();

            _overworldActions = _controls.Overworld;
            _overworldActions.Enable();

            // The device is recorded before the UI is told, so the UI receives whether the press
            // came from a gamepad.
            _controls.UI.Menu.performed += (context) =>
            {
                SetUsedDevice(context.control);
                Main.UI?.OnMenuButtonPressed(UsingGamepad);
            };

            _controls.UI.Cancel.performed += (context) =>
            {
                Main.UI.OnCancelPressed();
            };

            _controls.UI.Debug.performed += (context) =>
            {
                Main.DebugTools.enabled = !Main.DebugTools.enabled;
            };

            // Press and release both go to one handler, which reads the control's pressed state to
            // send either a virtual press or a virtual release.
            _controls.UI.ClickGamepad.started += HandleUIClickGamepad;
            _controls.UI.ClickGamepad.canceled += HandleUIClickGamepad;

            _controls.UI.DebugDPad.performed += ctx =>
            {
                var device = ctx.control.device;
                Debug.Log($"F{Time.frameCount} {device} D-Pad: {ctx.ReadValue<Vector2>()}");
            };

            // Index of the first Navigate binding whose path contains "leftStick", used by
            // EnableLeftStickNavigateMenus to silence only that binding.
            _navigateLeftStickBinding = _controls.UI.Navigate.bindings.IndexOf(b=>b.path.Contains("leftStick"));

            // ModeToggle(target, allowEnter, allowExit): the Toggle actions can open from Game
            // mode or close when visible, the gamepad Open actions only open, and the Exit actions
            // only close.
            _controls.UI.TogglePhotoMode.performed += (context) =>
            {
                ModeToggle(Main.PhotoMode);
            };

            _controls.UI.OpenPhotoModeGamepad.performed += (context) =>
            {
                ModeToggle(Main.PhotoMode, true, false);
            };

            _controls.UI.ToggleCards.performed += (context) =>
            {
                ModeToggle(Main.UI.Cards);
            };

            _controls.UI.OpenCardsGamepad.performed += (context) =>
            {
                ModeToggle(Main.UI.Cards, true, false);
            };

            _controls.UI.ExitCards.performed += (context) =>
            {
                ModeToggle(Main.UI.Cards, false);
            };

            _controls.UI.ToggleCatalog.performed += (context) =>
            {
                ModeToggle(Main.UI.Catalog);
            };

            _controls.UI.OpenCatalogGamepad.performed += (context) =>
            {
                ModeToggle(Main.UI.Catalog, true, false);
            };

            _controls.UI.ExitCatalog.performed += (context) =>
            {
                ModeToggle(Main.UI.Catalog, false);
            };

            _controls.UI.NextTab.performed += (context) =>
            {
                HandleTabPerformed(1);
            };

            _controls.UI.PreviousTab.performed += (context) =>
            {
                HandleTabPerformed(-1);
            };

            _controls.Game.GrabUse.performed += HandleGrabUsePerformed;
            _controls.Game.GrabUse.canceled += HandleGrabUseCanceled;

            _controls.Game.ReleaseItem.performed += (context) =>
            {
                ReleaseHeldItem();
            };

            _controls.Game.NextConnector.performed += (context) =>
            {
                // Only a Block as active item reacts; any other active item ignores the action.
                if (ActiveItem is Block block) block.UseNextConnector();
            };

            _controls.Game.GrabSeedFromIncubator.performed += (context) =>
            {
                Main.Game.GrabSeedFromIncubator();
            };

            _controls.Game.GrabNextFromClump.performed += (context) =>
            {
                Main.Game.GrabNextFromClump();
            };

            _controls.Game.GrabChainsaw.performed += (context) =>
            {
                Grab(Main.ToolShelf.Chainsaw);
            };

            _controls.Game.GrabVacuum.performed += (context) =>
            {
                Grab(Main.ToolShelf.Vacuum);
            };

            _controls.Game.AdvanceToNext.performed += (context) =>
            {
                Main.ProgressMeter.OnAdvanceButtonPressed();
            };

            _controls.Game.Undo.performed += (context) =>
            {
                Main.Game.UndoPlace();
            };

            _controls.Game.ClearClump.performed += (context) =>
            {
                // Clearing the clump is ignored outside sandbox mode.
                if (Main.Game.InSandboxMode)
                    Main.Clump.Clear();
            };

            _controls.Camera.FocusCameraOnSelected.performed += (context) =>
            {
                Main.Game.CurrentLevel?.FocusCameraAnchorOnSelectedBlock();
            };

            _controls.PhotoMode.TakeScreenshot.performed += (context) =>
            {
                Main.PhotoMode.TakeScreenshot();
            };

            _controls.PhotoMode.Record.performed += (context) =>
            {
                Main.PhotoMode.Record();
            };

            _controls.PhotoMode.ToggleHideUI.performed += (context) =>
            {
                Main.PhotoMode.ToggleHideUI();
            };

            // Viewpoints A, B and C map to slots 0, 1 and 2; the second argument is whether
            // SaveViewpoint is held at the moment the viewpoint button is performed.
            _controls.PhotoMode.ViewpointA.performed += (context) =>
            {
                Main.PhotoMode.StoreOrSetViewpoint(0, _controls.PhotoMode.SaveViewpoint.IsPressed());
            };

            _controls.PhotoMode.ViewpointB.performed += (context) =>
            {
                Main.PhotoMode.StoreOrSetViewpoint(1, _controls.PhotoMode.SaveViewpoint.IsPressed());
            };

            _controls.PhotoMode.ViewpointC.performed += (context) =>
            {
                Main.PhotoMode.StoreOrSetViewpoint(2, _controls.PhotoMode.SaveViewpoint.IsPressed());
            };

            // The overworld receives the raw navigate vector each time the action is performed.
            _controls.Overworld.Navigate.performed += (context) =>
            {
                Main.Overworld.Navigate(context.ReadValue<Vector2>());
            };

            _controls.Overworld.GoToLevel.performed += (context) =>
            {
                Main.Overworld.ZoomInOrCloseAndStartLevel();
            };
        }

        /// <summary>
        /// DualShockGamepad is matched before the generic Gamepad type because it is also a
        /// Gamepad; keyboards, mice and any other device fall through to KeyboardAndMouse.
        /// InputDeviceChanged fires only when the type actually changes.
        /// </summary>
        private void SetUsedDevice(InputControl control)
        {
            LastUsedDevice = control.device;

            var newDeviceType = control.device switch
            {
                DualShockGamepad => ControlDeviceType.GamepadDualshock,
                UnityEngine.InputSystem.Gamepad => ControlDeviceType.GamepadXbox,
                _ => ControlDeviceType.KeyboardAndMouse
            };

            if (CurrentDeviceType != newDeviceType)
            {
                CurrentDeviceType = newDeviceType;
                InputDeviceChanged?.Invoke();
            }
        }

        /// <summary>
        /// Runs after each input system update. A still mouse is ignored (zero delta), so the
        /// gamepad keeps control of the pointer until the mouse really moves; while inside the
        /// window the mouse position is copied to the glove and virtual mouse, and the OS cursor is
        /// shown only outside the window.
        /// </summary>
        private void AfterInputUpdate()
        {
            var time = InputState.currentTime;
            float deltaTime = (float)(time - _lastInputTime);
            
            _lastMousePosition = _mousePosition;

            // Read the true mouse position if connected.
            if (_systemMouse != null)
            {
                var mouseDelta = _systemMouse.delta.ReadValue();

                if (mouseDelta.NotZero())
                {
                    SetUsedDevice(_systemMouse);

                    _mousePosition = _systemMouse.position.ReadValue();
                    _pointerInsideWindow = Application.isFocused && _mousePosition.x >= 0 && _mousePosition.y >= 0
                        && _mousePosition.x < _screenWidth && _mousePosition.y < _screenHeight;

                    if (_pointerInsideWindow)
                    {
                        Main.Glove.SetScreenPosition(_mousePosition);

                        InputState.Change(_virtualMouse.position, _mousePosition);
                        InputState.Change(_virtualMouse.delta, mouseDelta);
                    }

                    Cursor.visible = !_pointerInsideWindow;
                }
            }

            // Use gamepad cursor.
            if (_controlMode == InputHandlerControlMode.Game)
            {
                var gamepadPointerMotion = _controls.Game.MovePointerGamepad.ReadValue<Vector2>();
                if (gamepadPointerMotion.NotZero())
                {
                    _pointerInsideWindow = true;
                    SetUsedDevice(_controls.Game.MovePointerGamepad.activeControl);

                    // Speed scales with screen height so the pointer crosses the same fraction of
                    // the screen per second at any resolution; e.g. speed 1, height 1080,
                    // sensitivity 1, 0.016 s and stick (1, 0) move it 17.28 pixels right.
                    var screenMotion = _gameConfig.GamepadCursorSpeed * _screenHeight * Option.GamepadCursorSensitivity.Value * deltaTime * gamepadPointerMotion;

                    // Update the mouse position.
                    _mousePosition += screenMotion;
                    // Clamped to the inclusive range 0 to width/height, whereas the mouse
                    // inside-window test uses strictly less than width/height.
                    _mousePosition.x = Mathf.Clamp(_mousePosition.x, 0f, _screenWidth);
                    _mousePosition.y = Mathf.Clamp(_mousePosition.y, 0f, _screenHeight);
                    InputState.Change(_virtualMouse.position, _mousePosition);
                    InputState.Change(_virtualMouse.delta, screenMotion);
                    _lastInputTime = time;

                    Main.Glove.SetScreenPosition(_mousePosition);

                    Cursor.visible = false;
                }
            }
            
            // The glove is refreshed after every input update, whether or not the pointer moved.
            Main.Glove.UpdatePosition();
            _lastInputTime = time;
        }

        /// <summary>
        /// Called once per frame from outside; while the pointer is outside the window it returns
        /// early, which also delays clearing CurrentClickConsumed.
        /// </summary>
        public void DoUpdate()
        {
            if (!_pointerInsideWindow) return;

            switch (_controlMode)
            {
                case InputHandlerControlMode.Game:
                case InputHandlerControlMode.Overworld:
                    UpdateGameAndCameraControls();
                    break;
                case InputHandlerControlMode.PhotoMode:
                    UpdatePhotoModeControls();
                    break;
            }

            if (CurrentClickConsumed)
            {
                // When mouse button released, unless currently moving camera.
                if (!_controls.Game.GrabUse.IsPressed() && !_controls.Camera.DragMoveCamera.IsPressed())
                {
                    CurrentClickConsumed = false;
                }
            }
        }

        /// <summary>
        /// With the mouse over a UI window, camera, rotation, zoom and item handling all pause;
        /// gamepad users keep control because the pointer test is skipped for them.
        /// </summary>
        private void UpdateGameAndCameraControls()
        {
            if (Main.UI.IsPointerOverWindow && !UsingGamepad) return;

            var cameraMotion = _controls.Camera.MoveCamera.ReadValue<Vector2>();
            if (cameraMotion.NotZero())
            {
                // Only gamepad or keyboard motion drives the orbit camera here, and only in Game
                // mode; mouse camera movement goes through the drag path below. DecayOrbitSpeed is
                // turned off so stick motion acts directly.
                if (UsingGamepad || _controls.Camera.MoveCamera.activeControl.device is Keyboard)
                {
                    if (_controlMode != InputHandlerControlMode.Overworld)
                    {
                        cameraMotion.x *= _gamepadInvertCameraHorizontal * _gameConfig.GamepadCameraRotateSpeed;
                        cameraMotion.y *= _gamepadInvertCameraVertical * _gameConfig.GamepadCameraVerticalSpeed;
                        Main.CameraController.MoveCamera(cameraMotion);
                        Main.CameraController.DecayOrbitSpeed = false;
                    }
                }
            }

            var overworldMotion = _controls.Overworld.MoveCamera.ReadValue<Vector2>();
            if (overworldMotion.NotZero())
            {
                Main.Overworld.MoveCamera(overworldMotion);
            }

            // Rotation applies only to a held Block previewing placement, clamped to -1..1. Mouse
            // input turns one snap angle per reading; other devices turn one snap angle on the
            // performed frame, nothing for 0.2 s, then BlockRotate speed times frame time per
            // frame. E.g. snap 15: first frame 15, held past 0.2 s then speed x dt.
            bool rotatingProp = false;
            var rotatePropAction = _controls.Game.RotateProp;
            float rotateProp = rotatePropAction.ReadValue<float>();
            if (rotateProp.NotZero() && IsHoldingItem)
            {
                if (ActiveItem is Block block && block.IsPreviewingForPlacement)
                {
                    rotateProp = Mathf.Clamp(rotateProp, -1f, 1f);

                    if (rotatePropAction.activeControl.device is Mouse)
                        rotateProp *= _gameConfig.BlockSnapAngle;
                    else if (rotatePropAction.WasPerformedThisFrame())
                    {
                        rotateProp *= _gameConfig.BlockSnapAngle;
                        _startRotatePropTime = Time.time;
                    }
                    else if (Time.time - _startRotatePropTime > 0.2f)
                        rotateProp *= Time.deltaTime * _gameConfig.GamepadRotatePropSpeed;
                    else
                        rotateProp = 0;

                    // Marked as rotating even when the step is zero, so the zoom below is skipped
                    // for the whole time the rotate input is held.
                    rotatingProp = true;
                    block.RotatePreview(rotateProp);
                }
            }

            // Gamepad zoom is scaled by frame time and GamepadZoomSpeed, scroll zoom by the fixed
            // ScrollZoomSpeed per reading; in Game mode a positive value shortens the orbit
            // distance.
            if (!rotatingProp)
            {
                float zoom = _controls.Camera.Zoom.ReadValue<float>();
                if (zoom.NotZero())
                {
                    SetUsedDevice(_controls.Camera.Zoom.activeControl.device);

                    zoom *= UsingGamepad ? Time.deltaTime * _gameConfig.GamepadZoomSpeed : _gameConfig.ScrollZoomSpeed;
                    if (_controlMode == InputHandlerControlMode.Overworld)
                    {
                        Main.Overworld.Zoom(zoom);
                    }
                    else if (_controlMode == InputHandlerControlMode.Game)
                    {
                        Main.CameraController.OrbitDistance -= zoom;
                    }
                }
            }

            // A held item gets OnMove each frame with the previous hold mode and returns the next
            // one; when it reports the cursor locked to the item, the glove shows it as a held
            // tool. A using item gets OnUse each frame, and with no active item a gamepad user
            // gets aim-assist hovering.
            if (ActiveItem != null)
            {
                if (ActiveItem.Held)
                {
                    _heldItemMoveMode = ActiveItem.OnMove(_heldItemMoveMode, _mousePosition);

                    if (_heldItemMoveMode == CursorHoldMode.CursorLockedToItem)
                    {
                        Main.Glove.HoldTool(ActiveItem);
                    }
                }

                if (ActiveItem.Using)
                {
                    // Item should handle GrabUse.IsPressed().
                    ActiveItem.OnUse(_mousePosition);
                }
            }
            else
            {
                // Hover nearby things with gamepad.
                if (UsingGamepad) HoverAimAssist();
            }

            // Camera dragging is handled only when no item is being used.
            if ((ActiveItem == null || !ActiveItem.Using))
            {

                if (MovingCamera)
                {
                    // Both axes are divided by screen height, so e.g. (960, 540) on a 1080-high
                    // screen records (0.889, 0.5) and drag speed does not depend on aspect ratio.
                    var screenPos = new Vector2(_mousePosition.x / Screen.height, _mousePosition.y / Screen.height);

                    _dragSmoother.Record(screenPos, Time.time);

                    if (_controlMode == InputHandlerControlMode.Overworld)
                    {
                        Main.Overworld.MoveCamera(_dragSmoother.GetSmoothVelocity(), true);
                    }
                    else
                    {
                        var velocity = _dragSmoother.GetSmoothVelocity();
                        velocity.x *= _gameConfig.CameraRotationDragSpeedDesktop;
                        // -2 x orbit distance x tan(half field of view) is the visible height at
                        // the orbit distance, so vertical drag is scaled by how much of the scene
                        // fills the screen; the sign flips the direction.
                        velocity.y *= -2f * Main.CameraController.OrbitDistance * Mathf.Tan(Main.MainCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                        Main.CameraController.MoveCamera(velocity);
                        Main.CameraController.DecayOrbitSpeed = true;
                    }

                    if (_controls.Camera.DragMoveCamera.WasReleasedThisFrame())
                    {
                        MovingCamera = false;
                    }
                }
                else
                {
                    // The press records the start point; a drag begins only with the mouse, while
                    // held, when the press is not already consumed and after more than 5 pixels of
                    // movement. Starting it resets the smoother so no old samples carry over, and
                    // consumes the press so its release does not also put an item down.
                    if (_controls.Camera.DragMoveCamera.WasPressedThisFrame())
                    {
                        _mousePressPosition = _mousePosition;
                    }
                    else if (!UsingGamepad && _controls.Camera.DragMoveCamera.IsPressed() && !CurrentClickConsumed)
                    {
                        // Start dragging camera.
                        if ((_mousePressPosition - _mousePosition).magnitude > 5)
                        {
                            MovingCamera = true;
                            _dragSmoother.Reset();
                            CurrentClickConsumed = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Look is scaled by the look sensitivity; gamepad look is further scaled by frame time,
        /// GamepadLookSpeed and the inversion multipliers and passed with the flag set. Move,
        /// raise/lower and zoom are passed every frame, including zero values.
        /// </summary>
        private void UpdatePhotoModeControls()
        {
            var lookAction = _controls.PhotoMode.Look;
            Vector2 look = lookAction.ReadValue<Vector2>();
            if (look.NotZero())
            {
                look *= Option.LookSensitivity.Value;

                // Apply speed for gamepad.
                if (lookAction.activeControl.device is UnityEngine.InputSystem.Gamepad)
                {
                    float speed = Time.deltaTime * Configs.Game.GamepadLookSpeed;
                    look.x *= speed * _gamepadInvertPhotoModeHorizontal;
                    look.y *= speed * _gamepadInvertPhotoModeVertical;
                    Main.PhotoMode.Look(look, true);
                }
                else
                {
                    Main.PhotoMode.Look(look);
                }
            }

            var move = _controls.PhotoMode.Move.ReadValue<Vector2>();
            var raiseLower = _controls.PhotoMode.RaiseLowerCamera.ReadValue<float>();

            Main.PhotoMode.Move(move, raiseLower);

            var zoom = _controls.PhotoMode.Zoom.ReadValue<float>();
            Main.PhotoMode.Zoom(zoom);
        }

        /// <summary>
        /// Hovers reported from outside are recorded as not aim-assisted, so aim assist never drops
        /// them by distance.
        /// </summary>
        public void Hover([NotNull] InteractableItem item)
        {
            Hover(item, false);
        }

        /// <summary>
        /// Hovering is allowed only in Game mode, with nothing held and no camera drag; any
        /// previous hover is cleared first, and the glove points with the activated gesture only
        /// when the item can be grabbed.
        /// </summary>
        private void Hover([NotNull] InteractableItem item, bool wasAimAssisted)
        {
            // Can't hover when holding an item or moving the camera.
            if (_controlMode != InputHandlerControlMode.Game || IsHoldingItem || MovingCamera) return;

            if (HoveredItem != null)
            {
                UnHover(HoveredItem);
            }

            item.Hovered = true;
            HoveredItem = item;

            _hoveredItemWasAimAssisted = wasAimAssisted;

            Main.Glove.PointAtObject(item.gameObject, HoveredItem.CanGrab ? Gesture.PointerActivated : Gesture.Pointing);
        }

        /// <summary>
        /// The active item is never unhovered here, so a held or selected item keeps its hover
        /// flag. A non-current item still has its flag cleared, but the glove is only released when
        /// it was the current hover.
        /// </summary>
        public void UnHover([NotNull] InteractableItem item)
        {
            if (item != ActiveItem)
            {
                if (item == HoveredItem)
                {
                    HoveredItem = null;
                    Main.Glove.UnPointAtObject(item.gameObject);
                }
                item.Hovered = false;
            }
        }

        /// <summary>
        /// The search radius is AimAssistMaxDistance times screen height, e.g. 0.1 x 1080 = 108
        /// pixels. WorldToScreenPoint puts camera depth in z while the pointer uses z = 10, so
        /// depth difference adds to each distance.
        /// </summary>
        private void HoverAimAssist()
        {
            InteractableItem closestTarget = null;
            float closestDistance = Screen.height * _gameConfig.AimAssistMaxDistance;
            var camera = Main.MainCamera;
            var mousePos = (Vector3) _mousePosition;
            mousePos.z = 10;

            // With a hover in place no new target is sought this frame; an aim-assisted hover is
            // dropped once it is beyond the radius, can no longer hover, or another item is
            // active.
            if (HoveredItem != null)
            {
                if (_hoveredItemWasAimAssisted && (Vector3.Distance(camera.WorldToScreenPoint(HoveredItem.transform.position), mousePos) > closestDistance || !HoveredItem.CanHover || ActiveItem != null && ActiveItem != HoveredItem))
                    UnHover(HoveredItem);
            }
            else
            {
                // Walking backwards lets destroyed, inactive or unhoverable entries be removed in
                // place without skipping the next entry; the nearest remaining one within the
                // radius wins.
                for (int i = _aimAssistInteractables.Count - 1; i >= 0; i--)
                {
                    var target = _aimAssistInteractables[i];

                    if (target == null || !target.gameObject.activeInHierarchy || !target.CanHover)
                    {
                        _aimAssistInteractables.RemoveAt(i);
                        continue;
                    }

                    var screenPosition = camera.WorldToScreenPoint(target.transform.position);
                    float distance = Vector3.Distance(mousePos, screenPosition);

                    if (distance < closestDistance)
                    {
                        closestTarget = target;
                        closestDistance = distance;
                    }
                }
            }

            if (closestTarget != null)
            {
                Hover(closestTarget, true);
            }
        }

        /// <summary>
        /// Any current active item is released first, which also deselects it, before the new item
        /// becomes selected and active.
        /// </summary>
        public void Select(InteractableItem item)
        {
            if (ActiveItem != null)
                Release(ActiveItem);

            item.Selected = true;
            ActiveItem = item;
            item.OnSelect();
            SelectedItemChanged?.Invoke();
        }

        /// <summary>
        /// Expects an active item; it is deselected and cleared without being released or unheld
        /// from the glove.
        /// </summary>
        public void Deselect()
        {
            var item = ActiveItem;
            item.Selected = false;
            ActiveItem = null;
            item.OnDeselect();
            SelectedItemChanged?.Invoke();
        }

        /// <summary>
        /// Any other active item is released and any other hovered item unhovered first. OnGrab
        /// runs only when the item was not already held, and its result sets the hold mode;
        /// grabbing an already held item skips OnGrab but still reattaches the glove and raises
        /// ItemGrabbed.
        /// </summary>
        public void Grab(InteractableItem item)
        {
            if (item != ActiveItem && ActiveItem != null)
                Release(ActiveItem);

            // if we're currently hovering over the item, release it before making it our active item
            if (item != HoveredItem && HoveredItem != null)
                UnHover(HoveredItem);

            ActiveItem = item;

            if (!item.Held)
            {
                item.Held = true;
                _heldItemMoveMode = item.OnGrab();
            }

            if (item.Held)
            {
                Main.Glove.HoldObject(item.gameObject, item.HoldAnimation);
            }

            // Clear the velocity when an item is grabbed.
            HeldItemVelocity = Vector3.zero;
            
            ItemGrabbed?.Invoke(item);
        }

        /// <summary>
        /// Glove and hover are cleared only when the item is the active one; deselection, StopUse,
        /// clearing Held, OnRelease and ItemReleased happen for any item passed in.
        /// </summary>
        public void Release(InteractableItem item)
        {
            if (item == ActiveItem)
            {
                ActiveItem = null;
                Main.Glove.UnHoldObject(item.gameObject);
                UnHover(item);
            }

            if (item.Selected)
            {
                item.Selected = false;
                item.OnDeselect();
                SelectedItemChanged?.Invoke();
            }

            StopUse(item);
            item.Held = false;
            item.OnRelease();

            ItemReleased?.Invoke(item);
        }

        /// <summary>
        /// Does nothing when no item is active.
        /// </summary>
        public void ReleaseHeldItem()
        {
            if (ActiveItem != null)
            {
                Release(ActiveItem);
            }
        }

        public void Put(InteractableItem item)
        {
            item.OnPut();
        }

        /// <summary>
        /// Starting to use an item ends any camera drag so the two never run together.
        /// </summary>
        public void StartUse(InteractableItem item)
        {
            item.OnStartUse();
            CancelMoveCamera();
        }

        public void StopUse(InteractableItem item)
        {
            item.OnStopUse();
        }

        /// <summary>
        /// Aim-assist candidates, kept free of duplicates by RegisterForAimAssist and pruned during
        /// HoverAimAssist; HandleGrabUsePerformed also requires the hovered item to be in this list
        /// before grabbing or poking it.
        /// </summary>
        private List<InteractableItem> _aimAssistInteractables;
        /// <summary>
        /// True when the current hover came from aim assist, which lets HoverAimAssist drop it by
        /// distance.
        /// </summary>
        private bool _hoveredItemWasAimAssisted;

        public void RegisterForAimAssist(InteractableItem interactableItem)
        {
            if (!_aimAssistInteractables.Contains(interactableItem))
            {
                _aimAssistInteractables.Add(interactableItem);
            }
        }

        public void DeregisterForAimAssist(InteractableItem item)
        {
            _aimAssistInteractables.Remove(item);
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void LogInteraction(InteractableItem item)
        {
        }

        /// <summary>
        /// Entering is possible only from Game mode; in any other mode the target closes if it is
        /// visible and closing is allowed. E.g. the catalog toggle in Menu mode with the catalog
        /// open hides it. SetVisible is always called with false as its second argument.
        /// </summary>
        private void ModeToggle(IVisibilityToggle target, bool allowEnter = true, bool allowExit = true)
        {
            if (allowEnter && _controlMode == InputHandlerControlMode.Game)
            {
                target.SetVisible(true, false);
            }
            else if (target.Visible && allowExit)
            {
                target.SetVisible(false, false);
            }
        }

        /// <summary>
        /// Index of the left-stick Navigate binding found in BindActions.
        /// </summary>
        private int _navigateLeftStickBinding;
        /// <summary>
        /// Hold mode returned by the held item's OnGrab and OnMove, passed back to OnMove each
        /// frame.
        /// </summary>
        private CursorHoldMode _heldItemMoveMode;

        /// <summary>
        /// On a press with a selected, active UI object that has a submit handler, the event system
        /// handles the press and the virtual mouse is untouched. Otherwise, and for every release,
        /// the left button of the virtual mouse is set to the pressed state, so the virtual button
        /// is never left down.
        /// </summary>
        private void HandleUIClickGamepad(InputAction.CallbackContext ctx)
        {
            bool isPressed = ctx.control.IsPressed();
        
            // Track which device sent the click.
            SetUsedDevice(ctx.control);

            // If a Unity UI button is selected, submit it.
            if (isPressed)
            {
                var selected = EventSystem.current.currentSelectedGameObject;

                if (selected != null && selected.activeInHierarchy &&
                    selected.TryGetComponent<ISubmitHandler>(out var _))
                {
                    // let the system handle UI button presses instead
                    return;
                }
            }

            // Else simulate virtual mouse left click.
            _virtualMouse.CopyState(out MouseState mouseState);
            mouseState.WithButton(MouseButton.Left, isPressed);
            InputState.Change(_virtualMouse, mouseState);
        }

        /// <summary>
        /// A held item starts being used, consuming the press only if it reports Using. A selected
        /// block whose gizmo operation is hovered starts a transform at the pointer. Otherwise a
        /// hovered item that is an aim-assist candidate is grabbed, or poked if it cannot be
        /// grabbed, and the press is consumed.
        /// </summary>
        private void HandleGrabUsePerformed(InputAction.CallbackContext ctx)
        {
            // If we are holding something, begin using it.
            if (ActiveItem != null)
            {
                if (ActiveItem.Held)
                {
                    StartUse(ActiveItem);

                    if (ActiveItem.Using)
                    {
                        CurrentClickConsumed = true;
                    }
                }
                else if (ActiveItem.Selected && ActiveItem is Block block && block.Gizmo != null && block.Gizmo.HoveringOperation)
                {
                    block.Gizmo.StartTransform(_mousePosition);
                    CurrentClickConsumed = true;
                }
            }

            // If we are hovering, grab the hovered item.
            else if (HoveredItem != null && _aimAssistInteractables.Contains(HoveredItem))
            {
                if (HoveredItem.CanGrab)
                {
                    Grab(HoveredItem);
                }
                else
                {
                    HoveredItem.OnPoke();
                }

                CurrentClickConsumed = true;
            }
        }

        /// <summary>
        /// Ignored during a camera drag. The item stops being used, and a held item that can be put
        /// is put down only when the press was not already consumed, so the release of the press
        /// that grabbed it does not immediately put it back.
        /// </summary>
        private void HandleGrabUseCanceled(InputAction.CallbackContext ctx)
        {
            // Stop using the held item.
            if (!MovingCamera && ActiveItem != null)
            {
                StopUse(ActiveItem);

                // Put the item down.
                if (ActiveItem.Held && ActiveItem.CanPut && !CurrentClickConsumed)
                {
                    // Captured before Put so the item just put is still known for auto-grabbing a
                    // similar clump item afterwards.
                    var itemInHand = ActiveItem;

                    Put(ActiveItem);
                    CurrentClickConsumed = true;

                    // Auto grab next item.
                    if (itemInHand is ClumpItem clumpItem && Option.AutoGrabNextItem.Value)
                    {
                        Main.Game.AutoGrabSimilarItem(clumpItem);
                    }
                }
            }
        }

        private ITabbable _currentTabbable;

        /// <summary>
        /// +1 for next tab and -1 for previous, forwarded to the registered tabbable and ignored
        /// when none is registered.
        /// </summary>
        private void HandleTabPerformed(int direction)
        {
            _currentTabbable?.SwitchTab(direction);
        }

        private void HandleScreenSizeChanged(int width, int height)
        {
            _screenWidth = width;
            _screenHeight = height;
        }

        /// <summary>
        /// Loading waits for the Prefs initialization callback. A missing or empty string leaves
        /// the bindings unchanged, and any exception while reading or parsing is logged without
        /// stopping startup. Overrides go onto the shared actions asset that Controls was built
        /// from.
        /// </summary>
        private void TryLoadBindingOverrides()
        {
            Prefs.Initialize(() =>
            {
                try
                {
                    var json = Prefs.GetString(BindingOverridesPrefsKey);
                    if (!string.IsNullOrEmpty(json))
                    {
                        Configs.Actions.LoadBindingOverridesFromJson(json);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Could not load binding overrides");
                    Debug.LogException(e);
                }
            });
        }

        /// <summary>
        /// Removes every override from the shared actions asset and deletes the saved key;
        /// BindingChanged is not raised here.
        /// </summary>
        public void ResetAllBindingOverrides()
        {
            Configs.Actions.RemoveAllBindingOverrides();
            Prefs.DeleteKey(BindingOverridesPrefsKey);
        }

        /// <summary>
        /// Listeners are notified first, then the complete current override set is serialised and
        /// saved, replacing the previous JSON.
        /// </summary>
        public void OnBindingOverrideChanged(InputAction action)
        {
            BindingChanged?.Invoke(action);

            var json = Configs.Actions.SaveBindingOverridesAsJson();
            Prefs.SetString(BindingOverridesPrefsKey, json);
        }
    }
}

/*
 * Wraps one InputActionAsset in typed accessors. The constructor looks up each action map and each
 * of its actions by name once, and keeps them in readonly fields. A small struct per map exposes
 * those actions as properties, together with Get, Enable, Disable and enabled for the whole map.
 * The map properties on Controls build a fresh struct on every read that holds only a reference
 * back to this object, so every copy reaches the same InputAction and InputActionMap instances.
 * The two control schemes are fetched lazily, and their index in the asset is cached after the
 * first lookup.
 */
using UnityEngine.InputSystem;

namespace PlantsGame.Input
{
    /// <summary>
    /// Wrapper over the game's input actions (Resources/InputActions.json), in the shape Unity generates:
    /// one struct per action map with its actions as properties, and the two control schemes.
    /// </summary>
    public class Controls
    {
        /// <summary>
        /// The asset that every map, action and control scheme here belongs to; it is fixed at
        /// construction, so all lookups stay tied to that one asset.
        /// </summary>
        public InputActionAsset asset { get; }

        /// <summary>
        /// Every lookup passes throwIfNotFound: true, so an asset lacking any of these maps or
        /// actions makes the constructor throw instead of leaving a null field. Renaming a map or
        /// action in the asset means the matching string here must change too. The constructor
        /// enables nothing, so no map reacts until a caller enables it.
        /// </summary>
        public Controls(InputActionAsset asset)
        {
            this.asset = asset;

            // UI
            m_UI = asset.FindActionMap("UI", throwIfNotFound: true);
            m_UI_Menu = m_UI.FindAction("Menu", throwIfNotFound: true);
            m_UI_Cancel = m_UI.FindAction("Cancel", throwIfNotFound: true);
            m_UI_Debug = m_UI.FindAction("Debug", throwIfNotFound: true);
            m_UI_ClickGamepad = m_UI.FindAction("ClickGamepad", throwIfNotFound: true);
            m_UI_DebugDPad = m_UI.FindAction("DebugDPad", throwIfNotFound: true);
            // The Overworld map also has a Navigate action. Each lookup runs on its own map, so
            // the two stay separate InputAction objects, and enabling one map does not enable the
            // other's Navigate.
            m_UI_Navigate = m_UI.FindAction("Navigate", throwIfNotFound: true);
            m_UI_TogglePhotoMode = m_UI.FindAction("TogglePhotoMode", throwIfNotFound: true);
            m_UI_OpenPhotoModeGamepad = m_UI.FindAction("OpenPhotoModeGamepad", throwIfNotFound: true);
            m_UI_ToggleCards = m_UI.FindAction("ToggleCards", throwIfNotFound: true);
            m_UI_OpenCardsGamepad = m_UI.FindAction("OpenCardsGamepad", throwIfNotFound: true);
            m_UI_ExitCards = m_UI.FindAction("ExitCards", throwIfNotFound: true);
            m_UI_ToggleCatalog = m_UI.FindAction("ToggleCatalog", throwIfNotFound: true);
            m_UI_OpenCatalogGamepad = m_UI.FindAction("OpenCatalogGamepad", throwIfNotFound: true);
            m_UI_ExitCatalog = m_UI.FindAction("ExitCatalog", throwIfNotFound: true);
            m_UI_NextTab = m_UI.FindAction("NextTab", throwIfNotFound: true);
            m_UI_PreviousTab = m_UI.FindAction("PreviousTab", throwIfNotFound: true);

            // Menu
            m_Menu = asset.FindActionMap("Menu", throwIfNotFound: true);
            // The Menu map is looked up with a single action.
            m_Menu_ScrollGamepad = m_Menu.FindAction("ScrollGamepad", throwIfNotFound: true);

            // Game
            m_Game = asset.FindActionMap("Game", throwIfNotFound: true);
            m_Game_GrabUse = m_Game.FindAction("GrabUse", throwIfNotFound: true);
            m_Game_ReleaseItem = m_Game.FindAction("ReleaseItem", throwIfNotFound: true);
            m_Game_NextConnector = m_Game.FindAction("NextConnector", throwIfNotFound: true);
            m_Game_GrabSeedFromIncubator = m_Game.FindAction("GrabSeedFromIncubator", throwIfNotFound: true);
            m_Game_GrabNextFromClump = m_Game.FindAction("GrabNextFromClump", throwIfNotFound: true);
            m_Game_GrabChainsaw = m_Game.FindAction("GrabChainsaw", throwIfNotFound: true);
            m_Game_GrabVacuum = m_Game.FindAction("GrabVacuum", throwIfNotFound: true);
            m_Game_AdvanceToNext = m_Game.FindAction("AdvanceToNext", throwIfNotFound: true);
            m_Game_Undo = m_Game.FindAction("Undo", throwIfNotFound: true);
            m_Game_ClearClump = m_Game.FindAction("ClearClump", throwIfNotFound: true);
            m_Game_MovePointerGamepad = m_Game.FindAction("MovePointerGamepad", throwIfNotFound: true);
            m_Game_RotateProp = m_Game.FindAction("RotateProp", throwIfNotFound: true);

            // Camera
            m_Camera = asset.FindActionMap("Camera", throwIfNotFound: true);
            m_Camera_FocusCameraOnSelected = m_Camera.FindAction("FocusCameraOnSelected", throwIfNotFound: true);
            // MoveCamera and Zoom have namesakes in the Overworld and PhotoMode maps; these fields
            // hold only the Camera map's versions.
            m_Camera_MoveCamera = m_Camera.FindAction("MoveCamera", throwIfNotFound: true);
            m_Camera_Zoom = m_Camera.FindAction("Zoom", throwIfNotFound: true);
            m_Camera_DragMoveCamera = m_Camera.FindAction("DragMoveCamera", throwIfNotFound: true);

            // PhotoMode
            m_PhotoMode = asset.FindActionMap("PhotoMode", throwIfNotFound: true);
            // These actions belong to the PhotoMode map, apart from the UI map's TogglePhotoMode
            // and OpenPhotoModeGamepad, so they react only while PhotoMode itself is enabled.
            m_PhotoMode_TakeScreenshot = m_PhotoMode.FindAction("TakeScreenshot", throwIfNotFound: true);
            m_PhotoMode_Record = m_PhotoMode.FindAction("Record", throwIfNotFound: true);
            m_PhotoMode_ToggleHideUI = m_PhotoMode.FindAction("ToggleHideUI", throwIfNotFound: true);
            m_PhotoMode_ViewpointA = m_PhotoMode.FindAction("ViewpointA", throwIfNotFound: true);
            m_PhotoMode_ViewpointB = m_PhotoMode.FindAction("ViewpointB", throwIfNotFound: true);
            m_PhotoMode_ViewpointC = m_PhotoMode.FindAction("ViewpointC", throwIfNotFound: true);
            m_PhotoMode_SaveViewpoint = m_PhotoMode.FindAction("SaveViewpoint", throwIfNotFound: true);
            m_PhotoMode_Look = m_PhotoMode.FindAction("Look", throwIfNotFound: true);
            m_PhotoMode_Move = m_PhotoMode.FindAction("Move", throwIfNotFound: true);
            m_PhotoMode_RaiseLowerCamera = m_PhotoMode.FindAction("RaiseLowerCamera", throwIfNotFound: true);
            m_PhotoMode_Zoom = m_PhotoMode.FindAction("Zoom", throwIfNotFound: true);

            // Overworld
            m_Overworld = asset.FindActionMap("Overworld", throwIfNotFound: true);
            m_Overworld_Navigate = m_Overworld.FindAction("Navigate", throwIfNotFound: true);
            m_Overworld_GoToLevel = m_Overworld.FindAction("GoToLevel", throwIfNotFound: true);
            m_Overworld_MoveCamera = m_Overworld.FindAction("MoveCamera", throwIfNotFound: true);
        }

        // UI
        private readonly InputActionMap m_UI;
        /// <summary>
        /// Filled once by the constructor and never reassigned; the UIActions properties read them
        /// directly on each access.
        /// </summary>
        private readonly InputAction m_UI_Menu;
        private readonly InputAction m_UI_Cancel;
        private readonly InputAction m_UI_Debug;
        private readonly InputAction m_UI_ClickGamepad;
        private readonly InputAction m_UI_DebugDPad;
        private readonly InputAction m_UI_Navigate;
        private readonly InputAction m_UI_TogglePhotoMode;
        private readonly InputAction m_UI_OpenPhotoModeGamepad;
        private readonly InputAction m_UI_ToggleCards;
        private readonly InputAction m_UI_OpenCardsGamepad;
        private readonly InputAction m_UI_ExitCards;
        private readonly InputAction m_UI_ToggleCatalog;
        private readonly InputAction m_UI_OpenCatalogGamepad;
        private readonly InputAction m_UI_ExitCatalog;
        private readonly InputAction m_UI_NextTab;
        private readonly InputAction m_UI_PreviousTab;

        /// <summary>
        /// Carries only the wrapper reference, so creating or copying it costs nothing and changes
        /// no state; every instance reads the same fields of the same Controls.
        /// </summary>
        public struct UIActions
        {
            private readonly Controls m_Wrapper;

            /// <summary>
            /// A default-constructed UIActions has a null wrapper, so its properties and Get would
            /// throw a NullReferenceException; instances come from Controls.UI.
            /// </summary>
            public UIActions(Controls wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction Menu => m_Wrapper.m_UI_Menu;
            public InputAction Cancel => m_Wrapper.m_UI_Cancel;
            public InputAction Debug => m_Wrapper.m_UI_Debug;
            public InputAction ClickGamepad => m_Wrapper.m_UI_ClickGamepad;
            public InputAction DebugDPad => m_Wrapper.m_UI_DebugDPad;
            public InputAction Navigate => m_Wrapper.m_UI_Navigate;
            public InputAction TogglePhotoMode => m_Wrapper.m_UI_TogglePhotoMode;
            public InputAction OpenPhotoModeGamepad => m_Wrapper.m_UI_OpenPhotoModeGamepad;
            public InputAction ToggleCards => m_Wrapper.m_UI_ToggleCards;
            public InputAction OpenCardsGamepad => m_Wrapper.m_UI_OpenCardsGamepad;
            public InputAction ExitCards => m_Wrapper.m_UI_ExitCards;
            public InputAction ToggleCatalog => m_Wrapper.m_UI_ToggleCatalog;
            public InputAction OpenCatalogGamepad => m_Wrapper.m_UI_OpenCatalogGamepad;
            public InputAction ExitCatalog => m_Wrapper.m_UI_ExitCatalog;
            public InputAction NextTab => m_Wrapper.m_UI_NextTab;
            public InputAction PreviousTab => m_Wrapper.m_UI_PreviousTab;

            public InputActionMap Get() => m_Wrapper.m_UI;
            /// <summary>
            /// Enable, Disable and enabled all act on the shared InputActionMap. Disabling through
            /// one UIActions copy therefore disables the map for every other copy and for any code
            /// holding the map itself.
            /// </summary>
            public void Enable() => Get().Enable();
            public void Disable() => Get().Disable();
            /// <summary>
            /// Reads the map's live state on every call; the struct caches nothing.
            /// </summary>
            public bool enabled => Get().enabled;

            /// <summary>
            /// Lets a UIActions value be passed wherever an InputActionMap is expected, yielding
            /// the same map that Get returns.
            /// </summary>
            public static implicit operator InputActionMap(UIActions set) => set.Get();
        }

        /// <summary>
        /// A new struct on every read, which stays cheap because it wraps only this reference; all
        /// reads see the same actions.
        /// </summary>
        public UIActions UI => new UIActions(this);

        // Menu
        private readonly InputActionMap m_Menu;
        private readonly InputAction m_Menu_ScrollGamepad;

        public struct MenuActions
        {
            private readonly Controls m_Wrapper;

            public MenuActions(Controls wrapper)
            {
                m_Wrapper = wrapper;
            }

            /// <summary>
            /// Reads the one action found in the Menu map.
            /// </summary>
            public InputAction ScrollGamepad => m_Wrapper.m_Menu_ScrollGamepad;

            public InputActionMap Get() => m_Wrapper.m_Menu;
            public void Enable() => Get().Enable();
            public void Disable() => Get().Disable();
            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(MenuActions set) => set.Get();
        }

        /// <summary>
        /// Same pattern as UI: the struct is rebuilt on each read and shares this object's fields.
        /// </summary>
        public MenuActions Menu => new MenuActions(this);

        // Game
        private readonly InputActionMap m_Game;
        private readonly InputAction m_Game_GrabUse;
        private readonly InputAction m_Game_ReleaseItem;
        private readonly InputAction m_Game_NextConnector;
        private readonly InputAction m_Game_GrabSeedFromIncubator;
        private readonly InputAction m_Game_GrabNextFromClump;
        private readonly InputAction m_Game_GrabChainsaw;
        private readonly InputAction m_Game_GrabVacuum;
        private readonly InputAction m_Game_AdvanceToNext;
        private readonly InputAction m_Game_Undo;
        private readonly InputAction m_Game_ClearClump;
        private readonly InputAction m_Game_MovePointerGamepad;
        private readonly InputAction m_Game_RotateProp;

        /// <summary>
        /// Like the other action structs, it holds nothing but the wrapper; its twelve properties
        /// forward to the fields filled in the constructor.
        /// </summary>
        public struct GameActions
        {
            private readonly Controls m_Wrapper;

            public GameActions(Controls wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction GrabUse => m_Wrapper.m_Game_GrabUse;
            public InputAction ReleaseItem => m_Wrapper.m_Game_ReleaseItem;
            public InputAction NextConnector => m_Wrapper.m_Game_NextConnector;
            public InputAction GrabSeedFromIncubator => m_Wrapper.m_Game_GrabSeedFromIncubator;
            public InputAction GrabNextFromClump => m_Wrapper.m_Game_GrabNextFromClump;
            public InputAction GrabChainsaw => m_Wrapper.m_Game_GrabChainsaw;
            public InputAction GrabVacuum => m_Wrapper.m_Game_GrabVacuum;
            public InputAction AdvanceToNext => m_Wrapper.m_Game_AdvanceToNext;
            public InputAction Undo => m_Wrapper.m_Game_Undo;
            public InputAction ClearClump => m_Wrapper.m_Game_ClearClump;
            public InputAction MovePointerGamepad => m_Wrapper.m_Game_MovePointerGamepad;
            public InputAction RotateProp => m_Wrapper.m_Game_RotateProp;

            /// <summary>
            /// Returns the map itself, so map-level operations that this struct does not wrap can
            /// still be reached.
            /// </summary>
            public InputActionMap Get() => m_Wrapper.m_Game;
            public void Enable() => Get().Enable();
            public void Disable() => Get().Disable();
            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(GameActions set) => set.Get();
        }

        public GameActions Game => new GameActions(this);

        // Camera
        private readonly InputActionMap m_Camera;
        private readonly InputAction m_Camera_FocusCameraOnSelected;
        private readonly InputAction m_Camera_MoveCamera;
        private readonly InputAction m_Camera_Zoom;
        private readonly InputAction m_Camera_DragMoveCamera;

        public struct CameraActions
        {
            private readonly Controls m_Wrapper;

            public CameraActions(Controls wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction FocusCameraOnSelected => m_Wrapper.m_Camera_FocusCameraOnSelected;
            public InputAction MoveCamera => m_Wrapper.m_Camera_MoveCamera;
            /// <summary>
            /// Distinct from PhotoModeActions.Zoom: it comes from the Camera map, so it reacts only
            /// while that map is enabled.
            /// </summary>
            public InputAction Zoom => m_Wrapper.m_Camera_Zoom;
            public InputAction DragMoveCamera => m_Wrapper.m_Camera_DragMoveCamera;

            public InputActionMap Get() => m_Wrapper.m_Camera;
            public void Enable() => Get().Enable();
            public void Disable() => Get().Disable();
            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(CameraActions set) => set.Get();
        }

        public CameraActions Camera => new CameraActions(this);

        // PhotoMode
        private readonly InputActionMap m_PhotoMode;
        private readonly InputAction m_PhotoMode_TakeScreenshot;
        private readonly InputAction m_PhotoMode_Record;
        private readonly InputAction m_PhotoMode_ToggleHideUI;
        private readonly InputAction m_PhotoMode_ViewpointA;
        private readonly InputAction m_PhotoMode_ViewpointB;
        private readonly InputAction m_PhotoMode_ViewpointC;
        private readonly InputAction m_PhotoMode_SaveViewpoint;
        private readonly InputAction m_PhotoMode_Look;
        private readonly InputAction m_PhotoMode_Move;
        private readonly InputAction m_PhotoMode_RaiseLowerCamera;
        private readonly InputAction m_PhotoMode_Zoom;

        public struct PhotoModeActions
        {
            private readonly Controls m_Wrapper;

            public PhotoModeActions(Controls wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction TakeScreenshot => m_Wrapper.m_PhotoMode_TakeScreenshot;
            public InputAction Record => m_Wrapper.m_PhotoMode_Record;
            public InputAction ToggleHideUI => m_Wrapper.m_PhotoMode_ToggleHideUI;
            public InputAction ViewpointA => m_Wrapper.m_PhotoMode_ViewpointA;
            public InputAction ViewpointB => m_Wrapper.m_PhotoMode_ViewpointB;
            public InputAction ViewpointC => m_Wrapper.m_PhotoMode_ViewpointC;
            public InputAction SaveViewpoint => m_Wrapper.m_PhotoMode_SaveViewpoint;
            public InputAction Look => m_Wrapper.m_PhotoMode_Look;
            public InputAction Move => m_Wrapper.m_PhotoMode_Move;
            public InputAction RaiseLowerCamera => m_Wrapper.m_PhotoMode_RaiseLowerCamera;
            public InputAction Zoom => m_Wrapper.m_PhotoMode_Zoom;

            public InputActionMap Get() => m_Wrapper.m_PhotoMode;
            public void Enable() => Get().Enable();
            public void Disable() => Get().Disable();
            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(PhotoModeActions set) => set.Get();
        }

        /// <summary>
        /// Also built per read. Enabling it enables the whole PhotoMode map at once, not individual
        /// actions.
        /// </summary>
        public PhotoModeActions PhotoMode => new PhotoModeActions(this);

        // Overworld
        private readonly InputActionMap m_Overworld;
        private readonly InputAction m_Overworld_Navigate;
        private readonly InputAction m_Overworld_GoToLevel;
        private readonly InputAction m_Overworld_MoveCamera;

        public struct OverworldActions
        {
            private readonly Controls m_Wrapper;

            public OverworldActions(Controls wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction Navigate => m_Wrapper.m_Overworld_Navigate;
            public InputAction GoToLevel => m_Wrapper.m_Overworld_GoToLevel;
            /// <summary>
            /// Comes from the Overworld map, not the Camera map's MoveCamera.
            /// </summary>
            public InputAction MoveCamera => m_Wrapper.m_Overworld_MoveCamera;

            public InputActionMap Get() => m_Wrapper.m_Overworld;
            public void Enable() => Get().Enable();
            public void Disable() => Get().Disable();
            public bool enabled => Get().enabled;

            /// <summary>
            /// Converting gives the same map as Get, so an OverworldActions can be handed to any
            /// API taking an InputActionMap.
            /// </summary>
            public static implicit operator InputActionMap(OverworldActions set) => set.Get();
        }

        public OverworldActions Overworld => new OverworldActions(this);

        /// <summary>
        /// -1 marks a scheme index not yet looked up; once it is set, the index is reused on every
        /// later read.
        /// </summary>
        private int m_KeyboardAndMouseSchemeIndex = -1;

        public InputControlScheme KeyboardAndMouseScheme
        {
            get
            {
                // Looked up by the scheme's name. The cached index relies on the asset's scheme
                // list keeping its order after the first read.
                if (m_KeyboardAndMouseSchemeIndex == -1) m_KeyboardAndMouseSchemeIndex = asset.FindControlSchemeIndex("Keyboard And Mouse");
                // Indexes the asset's current list on each read, so the result is whatever scheme
                // sits at that position now.
                return asset.controlSchemes[m_KeyboardAndMouseSchemeIndex];
            }
        }

        private int m_GamepadSchemeIndex = -1;

        public InputControlScheme GamepadScheme
        {
            get
            {
                // Same lazy lookup as KeyboardAndMouseScheme, with its own cache so the two
                // indices never mix.
                if (m_GamepadSchemeIndex == -1) m_GamepadSchemeIndex = asset.FindControlSchemeIndex("Gamepad");
                return asset.controlSchemes[m_GamepadSchemeIndex];
            }
        }
    }
}

namespace PlantsGame.Input
{
    /// <summary>
    /// How a held item and the cursor follow each other while the pointer moves.
    /// </summary>
    public enum CursorHoldMode
    {
        None,
        /// <summary>
        /// The item accelerates towards the cursor until it catches up.
        /// </summary>
        MoveItemTowardsCursor,
        ItemLockedToCursor,
        CursorLockedToItem
    }

    /// <summary>
    /// Which action maps InputHandler has enabled.
    /// </summary>
    public enum InputHandlerControlMode
    {
        Undefined,
        None,
        Game,
        Menu,
        Overworld,
        PhotoMode
    }

    /// <summary>
    /// The kind of device last used, which picks the icons of control hints.
    /// </summary>
    public enum ControlDeviceType
    {
        KeyboardAndMouse,
        GamepadXbox,
        GamepadDualshock
    }
}

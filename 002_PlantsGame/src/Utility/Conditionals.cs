namespace PlantsGame.Utility
{
    /// <summary>
    /// Which connected device a ConditionallyVisible object needs.
    /// </summary>
    public enum InputDeviceConditional
    {
        Any,
        Gamepad,
        Keyboard
    }

    /// <summary>
    /// Which platform a ConditionallyVisible object is shown on.
    /// </summary>
    public enum PlatformConditional
    {
        Any,
        Standalone
    }
}

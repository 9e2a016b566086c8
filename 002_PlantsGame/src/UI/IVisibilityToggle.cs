namespace PlantsGame
{
    /// <summary>
    /// Anything that can be shown and hidden: windows, the HUD and the floating widgets.
    /// </summary>
    public interface IVisibilityToggle
    {
        bool Visible { get; }

        /// <summary>
        /// instant skips the transition and applies the end state at once.
        /// </summary>
        void SetVisible(bool value, bool instant = false);
    }
}

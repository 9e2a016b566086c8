namespace PlantsGame.UI
{
    /// <summary>
    /// Receives the next and previous tab input while registered with the InputHandler.
    /// </summary>
    public interface ITabbable
    {
        /// <summary>
        /// direction is +1 for the next tab and -1 for the previous one.
        /// </summary>
        void SwitchTab(int direction);
    }
}

namespace PlantsGame
{
    public enum GameState
    {
        /// <summary>
        /// Before the first level or overworld is shown.
        /// </summary>
        Loading,
        Playing,
        Overworld,
        Sandbox
    }
}

namespace PlantsGame
{
    public enum LevelWinState
    {
        /// <summary>
        /// The stage is still being played.
        /// </summary>
        None,
        CanAdvance,
        Failed
    }
}

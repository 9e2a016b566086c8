namespace PlantsGame.Levels
{
    /// <summary>
    /// How much of a level is shown: nothing, its preview from the overworld, or all of it while
    /// it is played.
    /// </summary>
    public enum LevelState
    {
        Hidden,
        OverworldPreview,
        Playing
    }

    /// <summary>
    /// Progress of a level as an overworld node shows it.
    /// </summary>
    public enum LevelCompletion
    {
        Locked,
        Unlocked,
        Completed
    }
}

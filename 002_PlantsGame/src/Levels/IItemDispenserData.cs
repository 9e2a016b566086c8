namespace PlantsGame.Levels
{
    /// <summary>
    /// How far the level's item dispenser has got: the batch, and how often it has repeated.
    /// </summary>
    public interface IItemDispenserData
    {
        int BatchIndex { get; }
        int BatchRepeat { get; }
    }
}

namespace PlantsGame.Blocks
{
    /// <summary>
    /// Saved as a byte, so the values must not change.
    /// </summary>
    public enum SeedContainerState : byte
    {
        Closed = 0,
        Opened = 1,
        Collected = 2
    }

    /// <summary>
    /// Whether the player must take the seed out of a container before the level hands out its
    /// other items.
    /// </summary>
    public enum SeedContainerCollectionRule
    {
        CollectSeedFirst,
        GiveItemsFirst
    }
}

namespace PlantsGame
{
    public enum BlockMode
    {
        /// <summary>
        /// First member, so it is the default value of a BlockMode.
        /// </summary>
        Undefined,
        Mini,
        Preview,
        Placed,
        PlacedAndFrozen
    }
}

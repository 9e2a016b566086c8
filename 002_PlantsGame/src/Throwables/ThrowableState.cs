namespace PlantsGame.Throwables
{
    /// <summary>
    /// Where a throwable is in its life. Awake sets InLevel, which is not the first value, so that
    /// first set counts as a change.
    /// </summary>
    public enum ThrowableState
    {
        InClump,
        InIncubator,
        InLevel,
        Thrown,
        Consumed
    }
}

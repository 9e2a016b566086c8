namespace PlantsGame.Lighting
{
    /// <summary>
    /// Where a custom lighting preset came from.
    /// </summary>
    public enum LightingPresetSource
    {
        Unknown
    }
}

namespace PlantsGame
{
    /// <summary>
    /// Marks an asset or component that holds FMOD event paths.
    /// </summary>
    public interface IHasSoundRefs
    {
    }
}

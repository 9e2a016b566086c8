namespace PlantsGame
{
    /// <summary>
    /// A pooled object that is told when it is taken from its pool.
    /// </summary>
    public interface IPoolable
    {
        void OnSpawn();
    }
}

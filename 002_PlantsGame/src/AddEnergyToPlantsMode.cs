/*
 * Picks which plants in range receive energy: all, or the closest still growing.
 */
namespace PlantsGame
{
    public enum AddEnergyToPlantsMode
    {
        AllInRange,
        ClosestGrowable
    }
}

/*
 * Enumerates how moving on from a level is allowed or blocked.
 */
namespace PlantsGame
{
    public enum AdvanceCondition
    {
        AdvanceManuallyWhenProgressIsFull,
        AdvanceAutomaticallyWhenAllItemsPlaced,
        CanNotAdvance
    }
}

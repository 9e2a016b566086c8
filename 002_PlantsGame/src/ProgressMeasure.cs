/*
 * Selects how level progress is measured: coverage, branches, or not at all.
 */
namespace PlantsGame
{
    public enum ProgressMeasure
    {
        Coverage,
        Branches,
        None
    }
}

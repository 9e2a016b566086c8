namespace PlantsGame.UI
{
    /// <summary>
    /// Something that shows the build version.
    /// </summary>
    public interface IHasVersionLabel
    {
        void SetVersionLabel(string label);
    }
}

namespace PlantsGame
{
    /// <summary>
    /// A panel of DebugTools, drawn with IMGUI while it is expanded.
    /// </summary>
    public interface IDebugPanel
    {
        void DrawDebugPanel();
    }
}

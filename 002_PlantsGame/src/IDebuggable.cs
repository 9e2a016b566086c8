/*
 * Contract for objects that draw their own debug GUI.
 */
namespace PlantsGame
{
    public interface IDebuggable
    {
        void OnDebugGUI();
    }
}

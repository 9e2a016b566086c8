using System.Collections.Generic;
using PlantsGame.Levels;

namespace PlantsGame.Tutorial
{
    /// <summary>
    /// One step of a level's tutorial; the step is done when the coroutine Do ends.
    /// </summary>
    public interface ITutorialStep
    {
        IEnumerator<float> Do(Tutorial tutorial, Game game, Level level);
        bool HideWhileHoldingItem { get; }
    }
}

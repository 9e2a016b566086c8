using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlantsGame.UI
{
    /// <summary>
    /// Interface in mind of reuse: this allows some UI object to propagate selection management events
    /// Implementations should probably bind to this and bubble it up
    /// </summary>
    public interface ISelectionManager
    {
        bool OnSelect(ISelectionSource source, BaseEventData eventData);
        bool OnPointerEnter(ISelectionSource source);
        bool OnPointerExit(ISelectionSource source);
        bool OnPointerUp(ISelectionSource source);
    }

    /// <summary>
    /// Interface representing an event capable of being selected; there will always be some area of code responding to selection changed events (or has to be written)
    /// This allows us to cascade that to other interested parties.
    /// </summary>
    public interface ISelectionSource
    {
        string name { get; }
        Transform transform { get; }
        GameObject gameObject { get; }
    }

    /// <summary>
    /// Carries selection events from a source up through its ancestors to every ISelectionManager
    /// on them.
    /// </summary>
    internal static class SelectionManagement
    {
        /// <summary>
        /// Delegate, name it nicely
        /// </summary>
        /// <param name="manager">The manager that should respond to this</param>
        /// <param name="source">The source for their query</param>
        /// <returns>Whether to keep bubbling or not; we early exit on false</returns>
        public delegate bool Bubblable(ISelectionManager manager, ISelectionSource source, BaseEventData eventData);
        /// <summary>
        /// Small helper for determing the targeted method
        /// </summary>
        public static bool OnSelect(ISelectionManager manager, ISelectionSource source, BaseEventData eventData) => manager.OnSelect(source, eventData);
        /// <summary>
        /// The pointer calls drop the event data to fit one common delegate shape.
        /// </summary>
        public static bool OnPointerEnter(ISelectionManager manager, ISelectionSource source, BaseEventData _) => manager.OnPointerEnter(source);
        public static bool OnPointerExit(ISelectionManager manager, ISelectionSource source, BaseEventData _) => manager.OnPointerExit(source);
        public static bool OnPointerUp(ISelectionManager manager, ISelectionSource source, BaseEventData _) => manager.OnPointerUp(source);

        // Reused list cache
        private static readonly List<ISelectionManager> TempSelectionManagersList = new();

        /// <summary>
        /// Just nicer to not have to remember the borderline convoluted iteration with the right break goes
        /// </summary>
        /// <param name="source">The original event creator</param>
        /// <param name="eventMethod">The method to call on each relavant event handler</param>
        public static void BubbleEvent(ISelectionSource source, BaseEventData eventData, Bubblable eventMethod)
        {
            // We just iterate upwards in the hierarchy, querying all selection managers on the parents until one of them doesn't want to bubble anymore
            for (var parent = source.transform; parent != null; parent = parent.parent)
            {
                // Includes the break condition
                var bubble = true;

                // A shared static list means this is not reentrant: a handler that bubbles again
                // would clear it during the loop.
                TempSelectionManagersList.Clear();
                parent.GetComponents(TempSelectionManagersList);
                for (int i = 0; i < TempSelectionManagersList.Count; i++)
                {
                    var manager = TempSelectionManagersList[i];
                    // Every manager on the same object is called; bubbling stops after that object
                    // if any of them returned false.
                    bubble &= eventMethod(manager, source, eventData);
                }

                if (!bubble)
                {
                    break;
                }
            }
        }
    }
}

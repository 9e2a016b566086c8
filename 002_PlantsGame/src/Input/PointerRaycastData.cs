/*
 * Holds the interactable and draggable targets found for one pointer as a value pair.
 */
namespace PlantsGame.Input
{
    public struct PointerRaycastData
    {
        public IInteractable Interactable;

        public IDraggable Draggable;
    }
}

/*
 * Pointer callbacks for scene objects: IInteractable receives press and release and exposes
 * CanInteract, and IDraggable extends it with begin, ongoing and end drag, each given the same
 * PointerData.
 */
namespace PlantsGame.Input
{
    public interface IDraggable : IInteractable
    {
        void OnBeginDrag(PointerData pointerData);

        void OnDrag(PointerData pointerData);

        void OnEndDrag(PointerData pointerData);
    }

    public interface IInteractable
    {
        bool CanInteract { get; }

        void OnPointerDown(PointerData pointerData);

        void OnPointerUp(PointerData pointerData);
    }
}

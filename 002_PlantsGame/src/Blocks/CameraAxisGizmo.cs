/*
 * A draggable handle that slides on a horizontal plane through its current position, following the
 * cursor ray from the main camera. The first move after a grab records the offset between the
 * handle and the hit point, so the handle keeps that offset from the cursor instead of jumping to
 * it.
 */
using PlantsGame.Input;
using UnityEngine;

namespace PlantsGame.Blocks
{
    public class CameraAxisGizmo : InteractableItem
    {
        [SerializeField] private Renderer _arrowRenderer;
        
        private bool _moving;
        private bool _firstGrab;
        private Vector3 _offset;

        public override bool CanGrab => true;

        public override void SetHighlighted(bool value)
        {
            // Reading .material gives this renderer its own material copy, so only the alpha of
            // this arrow changes.
            _arrowRenderer.material.color = value ? new Color(1, 1, 1, 0.7f) : new Color(1, 1, 1, 0.4f);
        }

        public override CursorHoldMode OnGrab()
        {
            _firstGrab = true;
            return CursorHoldMode.None;
        }

        public override CursorHoldMode OnMove(CursorHoldMode holdMode, Vector2 cursorPosition)
        {
            var plane = new Plane(Vector3.up, transform.position);
            var ray = Main.MainCamera.ScreenPointToRay(cursorPosition);

            // If the ray misses the plane, for instance when it runs parallel to it, the position
            // is left unchanged.
            if (plane.Raycast(ray, out var distance))
            {
                var point = ray.GetPoint(distance);
                if (_firstGrab)
                {
                    _offset = transform.position - point;
                    _firstGrab = false;
                }

                transform.position = point + _offset;
            }

            return holdMode;
        }
    }
}
